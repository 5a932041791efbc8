/*
 * Plain property bags for paged listings from the store platform. ProductsTray and CustomersTray
 * each pair a Paging block, a list of Sort keys and the names of available filters with a list of
 * wrapper objects: ProductResponse holds one ProductObj and CustomerResponse holds one
 * CustomerObj. ProductObj carries its Variant list, MetaTags, an ObjUrl and PaymentOptionDetail
 * entries, and CustomerObj carries address ids. Apart from Paging, nearly every scalar is a
 * string, so prices, stock, flags and dates arrive as text, and any caller doing arithmetic or
 * comparisons has to parse them first. No type here has logic or default values, so every list
 * stays null until something assigns it.
 */
using System.Collections.Generic;

namespace Portal.TrayEcommerce.Models.ClassesTray
{
    /// <summary>
    /// Page position counters for a listing; as ints they hold zero when never set.
    /// </summary>
    public class Paging
    {
        public int total { get; set; }
        public int page { get; set; }
        public int offset { get; set; }
        public int limit { get; set; }
        public int maxLimit { get; set; }
    }

    /// <summary>
    /// One payment choice shown for a product; plots, value and tax are text, not numbers.
    /// </summary>
    public class PaymentOptionDetail
    {
        public string display_name { get; set; }
        public string type { get; set; }
        public string plots { get; set; }
        public string value { get; set; }
        public string tax { get; set; }
    }

    /// <summary>
    /// Product listing page. Each element of Products wraps one ProductObj under its Product
    /// property, so reading a product always goes through that extra level.
    /// </summary>
    public class ProductsTray
    {
        public Paging paging { get; set; }
        public List<Sort> sort { get; set; }
        public List<string> availableFilters { get; set; }
        public List<ProductResponse> Products { get; set; }
    }

    /// <summary>
    /// Customer listing page, built the same way as ProductsTray, with each element of Customers
    /// wrapping one CustomerObj.
    /// </summary>
    public class CustomersTray
    {
        public Paging paging { get; set; }
        public List<Sort> sort { get; set; }
        public List<string> availableFilters { get; set; }
        public List<CustomerResponse> Customers { get; set; }
    }

    public class ProductResponse
    {
        public ProductObj Product { get; set; }
    }

    public class CustomerResponse
    {
        public CustomerObj Customer { get; set; }
    }

    /// <summary>
    /// A sort key, identified only by its text id.
    /// </summary>
    public class Sort
    {
        public string id { get; set; }
    }

    /// <summary>
    /// Full product record. Flags such as is_kit, available, hot and has_variation are strings, so
    /// tests on them compare text. related_categories, AdditionalInfos and ProductImage are untyped
    /// object lists and must be cast or re-read before use.
    /// </summary>
    public class ProductObj
    {
        public string modified { get; set; }
        public string ean { get; set; }
        public string is_kit { get; set; }
        public string slug { get; set; }
        public string ncm { get; set; }
        public string activation_date { get; set; }
        public string deactivation_date { get; set; }
        public string deactivation_status_history { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public string price { get; set; }
        public string cost_price { get; set; }
        public string dollar_cost_price { get; set; }
        public string promotional_price { get; set; }
        public string start_promotion { get; set; }
        public string end_promotion { get; set; }
        public string brand { get; set; }
        public string brand_id { get; set; }
        public string model { get; set; }
        public string weight { get; set; }
        public string length { get; set; }
        public string width { get; set; }
        public string height { get; set; }
        public string stock { get; set; }
        public string category_id { get; set; }
        public string available { get; set; }
        public string available_in_store { get; set; }
        public string availability { get; set; }
        public string reference { get; set; }
        public string hot { get; set; }
        public string release { get; set; }
        public string additional_button { get; set; }
        public string has_variation { get; set; }
        public string rating { get; set; }
        public string count_rating { get; set; }
        public string quantity_sold { get; set; }
        /// <summary>
        /// Product page address, in both http and https forms.
        /// </summary>
        public ObjUrl url { get; set; }
        public string created { get; set; }
        public string payment_option { get; set; }
        public List<PaymentOptionDetail> payment_option_details { get; set; }
        public List<object> related_categories { get; set; }
        public string release_date { get; set; }
        public string shortcut { get; set; }
        public string virtual_product { get; set; }
        public string minimum_stock { get; set; }
        public string minimum_stock_alert { get; set; }
        public string free_shipping { get; set; }
        public string video { get; set; }
        public List<MetaTags> metatag { get; set; }
        public string payment_option_html { get; set; }
        public string upon_request { get; set; }
        public string available_for_purchase { get; set; }
        public List<string> all_categories { get; set; }
        public List<object> AdditionalInfos { get; set; }
        public List<object> ProductImage { get; set; }
        public string id_campaign { get; set; }
        public string kit_has_variation { get; set; }
        /// <summary>
        /// Per-variant rows; each variant has its own price, stock, dimensions and promotion
        /// window, separate from the parent product's.
        /// </summary>
        public List<Variant> Variant { get; set; }
    }

    public class MetaTags
    {
        public string type { get; set; }
        public string content { get; set; }
        public string local { get; set; }
    }

    public class Variant
    {
        public string id { get; set; }
        public string ean { get; set; }
        public string order { get; set; }
        public string product_id { get; set; }
        public string price { get; set; }
        public string cost_price { get; set; }
        public string stock { get; set; }
        public string minimum_stock { get; set; }
        public string reference { get; set; }
        public string weight { get; set; }
        public string cubic_weight { get; set; }
        public string length { get; set; }
        public string width { get; set; }
        public string height { get; set; }
        public string start_promotion { get; set; }
        public string end_promotion { get; set; }
        public string promotional_price { get; set; }
        public string available { get; set; }
    }

    public class ObjUrl
    {
        public string http { get; set; }
        public string https { get; set; }
    }

    /// <summary>
    /// Customer record; cpf and cnpj are both plain text, and CustomerAddress entries carry only an
    /// id, so no address details are held in this object.
    /// </summary>
    public class CustomerObj
    {
        public string id { get; set; }
        public string name { get; set; }
        public string cpf { get; set; }
        public string birth_date { get; set; }
        public string gender { get; set; }
        public string email { get; set; }
        public string cnpj { get; set; }
        public string last_visit { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string newsletter { get; set; }
        public string created { get; set; }
        public string registration_date { get; set; }
        public string modified { get; set; }
        public List<CustomerAddressObj> CustomerAddress { get; set; }
    }

    public class CustomerAddressObj
    {
        public string id { get; set; }
    }

    /// <summary>
    /// Wraps a single Customer under the property of the same name.
    /// </summary>
    public class ObjectCustomer
    {
        public Customer Customer { get; set; }
    }
}
