/*
 * Maps the store's order JSON: a paged list of order ids, and a full order with its coupon,
 * customer and items.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Portal.TrayEcommerce.Models.ClassesTray
{
    /// <summary>
    /// Shapes of the store's order JSON. They are read with Json.NET, which matches names
    /// case-insensitively; names made of several words carry their snake_case key.
    /// </summary>
    public class OrdersTrayList
    {
        /// <summary>
        /// Paging holds the page data that comes with the order list.
        /// </summary>
        public Paging Paging { get; set; }
        /// <summary>
        /// Each list entry wraps one order under an Order key, and only its Id is read here, so
        /// full details need a separate read into TrayDadosPedidoObj.
        /// </summary>
        public List<OrderResponse> Orders { get; set; }
    }

    public class OrderResponse
    {
        public OrderList Order { get; set; }
    }

    public class OrderList
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// Wrapper for a single-order reply, where the order sits under the Order key.
    /// </summary>
    public class TrayDadosPedidoObj
    {
        public TrayOrderObj Order { get; set; }
    }

    public class TrayOrderObj
    {
        /// <summary>
        /// The id is kept as a string and compared as text, not as a number.
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Money fields arrive and stay as strings, so any arithmetic needs a parse first, and the
        /// parse must follow the number format used in the JSON.
        /// </summary>
        [JsonProperty("shipment_value")]
        public string ShipmentValue { get; set; }
        [JsonProperty("partial_total")]
        public string PartialTotal { get; set; }
        public string Discount { get; set; }
        public string Taxes { get; set; }
        public string Total { get; set; }
        [JsonProperty("total_comission")]
        public string TotalComission { get; set; }
        [JsonProperty("discount_coupon")]
        public string DiscountCoupon { get; set; }
        [JsonProperty("store_note")]
        public string StoreNote { get; set; }
        [JsonProperty("customer_note")]
        public string CustomerNote { get; set; }
        /// <summary>
        /// Null when the JSON has no coupon object, so code that reads Coupon.Code must check for
        /// null first.
        /// </summary>
        public TrayCouponObj Coupon { get; set; }
        public TrayCustomerObj Customer { get; set; }
        /// <summary>
        /// Each entry is a TrayProductsSoldClass that holds the actual item in its own ProductsSold
        /// property, which gives two levels of nesting.
        /// </summary>
        public List<TrayProductsSoldClass> ProductsSold { get; set; }
    }

    public class TrayCouponObj
    {
        public string Discount { get; set; }
        public string Code { get; set; }
    }

    public class TrayCustomerObj
    {
        public string Type { get; set; }
        /// <summary>
        /// CPF and CNPJ are separate string fields, so the document number is read from whichever
        /// one the reply fills in.
        /// </summary>
        public string CPF { get; set; }
        public string CNPJ { get; set; }
        public string Name { get; set; }
        [JsonProperty("company_name")]
        public string CompanyName { get; set; }
        [JsonProperty("state_inscription")]
        public string StateInscription { get; set; }
        public string Address { get; set; }
        public string Number { get; set; }
        public string Complement { get; set; }
        public string Neighborhood { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        /// <summary>
        /// The postal code is kept as text, so formatting such as dashes is preserved as received.
        /// </summary>
        [JsonProperty("zip_code")]
        public string ZipCode { get; set; }
        public string Phone { get; set; }
        public string Cellphone { get; set; }
        public string Email { get; set; }
    }

    public class TrayProductsSoldClass
    {
        /// <summary>
        /// This property name repeats the list's name because the JSON nests each item under the
        /// same key.
        /// </summary>
        public TrayProductSoldObj ProductsSold { get; set; }
    }

    public class TrayProductSoldObj
    {
        /// <summary>
        /// Reference and ProductId are two separate item identifiers, both kept as strings.
        /// </summary>
        public string Reference { get; set; }
        [JsonProperty("product_id")]
        public string ProductId { get; set; }
        /// <summary>
        /// Quantity and Price are strings like the other numeric fields and must be parsed before
        /// use.
        /// </summary>
        public string Quantity { get; set; }
        public string Price { get; set; }
    }
}
