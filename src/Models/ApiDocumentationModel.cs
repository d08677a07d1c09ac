/*
 * Groups two nested property bags, contact details and a license name with its Url, inside an
 * outer class that has no members of its own.
 */
namespace RTLS.Api.Models
{
    public class ApiDocumentationModel
    {
        public class Contact
        {
            public string Name { get; set; }
            public string Email { get; set; }
            public string Url { get; set; }
        }

        public class License
        {
            public string Name { get; set; }
            public string Url { get; set; }
        }
    }
}
