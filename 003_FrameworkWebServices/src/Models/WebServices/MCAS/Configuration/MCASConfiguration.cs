/*
 * One named configuration setting: a key with its string value.
 */
namespace Framework.WebServices.Models.WebServices.MCAS.Configuration
{
    public class MCASConfiguration
    {
        public string KeyName { get; set; }
        public string KeyValue { get; set; }
    }
}
