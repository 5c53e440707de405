/*
 * Hands out WebClient objects, reusing the first one in the list that is not busy and otherwise
 * creating one with default credentials and the system proxy. Both methods are synchronized on the
 * pool instance. Clients stay in the list after being handed out; ReturnToPool only removes a
 * client once the list holds more than PoolThreshold.
 */
using System.Collections.Generic;
using System.Net;
using System.Runtime.CompilerServices;

namespace ElroNex.WebServiceAPI
{
    public class WebClientPool
    {
        List<WebClient> WebClientItems = new List<WebClient>();
        int PoolThreshold = 10;

        [MethodImpl(MethodImplOptions.Synchronized)]
        public WebClient GetIdleWebClientObject()
        {
            foreach(WebClient item in WebClientItems)
            {
                if(!item.IsBusy)
                {
                    Log.Instance.WriteLine("reused webclient");
                    // Clears the previous request's headers, such as cookie and token, so they are
                    // not added a second time.
                    item.Headers.Clear();
                    return item;
                }
            }
            //no idle object, create a new one
            Log.Instance.WriteLine("new webclient");
            WebClient newitem = new WebClient();
            newitem.UseDefaultCredentials = true;
            newitem.Proxy = WebRequest.GetSystemWebProxy();
            WebClientItems.Add(newitem);
            return newitem;
        }

        //Put the object back in the pool
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void ReturnToPool(WebClient item)
        {
            // With 11 clients listed, returning one removes it and leaves 10; with 10 or fewer, it
            // stays for reuse.
            if (WebClientItems.Count > PoolThreshold) WebClientItems.Remove(item);
        }
    }
}
