/*
 * Holds a numeric error code together with its error text.
 */
namespace DorriRix.Models
{
   public class ErrorModels
    {
        public int ErrorCode { get; set; }
        public string ErrorString { get; set; }
    }
}
