/*
 * Contract for a web view message that exposes its path, key-value data and raw text.
 */
using System.Collections.Generic;

namespace TaldaRio.WebViewSDK {
    public interface IWebViewMessage {
    	string GetPath();
    	Dictionary<string, string> GetData();
        string GetRawMessage();
    }

}
