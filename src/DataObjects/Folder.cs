/*
 * A folder item that adds an owning user id, a description and a count to Item.
 */
using ElroNex.WebServiceAPI;
using Newtonsoft.Json.Linq;

using System.Runtime.CompilerServices;

namespace ElroNex.DataObjects
{
    public class Folder : Item
    {        
        public int UserId { get; set; }
        public string Description { get; set; }

        public int Count { get; set; }
    }
}
