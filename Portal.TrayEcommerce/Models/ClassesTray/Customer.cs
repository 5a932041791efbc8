namespace Portal.TrayEcommerce.Models.ClassesTray
{
    /// <summary>
    /// A customer as the store's detail route returns it: the listing fields plus the documents,
    /// phones and address. Read with System.Text.Json, so the names follow the JSON keys exactly and
    /// every value must come as a string.
    /// </summary>
    public class Customer : CustomerObj
    {
        public string type { get; set; }
        public string rg { get; set; }
        public string company_name { get; set; }
        public string state_inscription { get; set; }
        public string phone { get; set; }
        public string cellphone { get; set; }
        public string address { get; set; }
        public string number { get; set; }
        public string complement { get; set; }
        public string neighborhood { get; set; }
        public string zip_code { get; set; }
    }

    /// <summary>
    /// One customer address as the store's address route returns it, with no wrapper object. Type
    /// "0" is the billing address.
    /// </summary>
    public class CustomerAddress : CustomerAddressObj
    {
        public string type { get; set; }
        public string address { get; set; }
        public string number { get; set; }
        public string complement { get; set; }
        public string neighborhood { get; set; }
        public string zip_code { get; set; }
        public string city { get; set; }
        public string state { get; set; }
    }
}
