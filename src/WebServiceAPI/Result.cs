/*
 * Private status code, as int and string, plus a message.
 */
namespace ElroNex.WebServiceAPI
{
    class Result
    {
        private int statusCodeInt;
        private string statusCodeStr;

        private string message;
    }
}
