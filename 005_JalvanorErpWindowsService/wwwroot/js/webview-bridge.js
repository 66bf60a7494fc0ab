// 壳程序桥接请求/应答：页面发 {requestId, action, payload}，壳处理后经 webviewBridge.__onShellMessage
// 回传 {requestId, action, success, payload, error}（002 MainWindow.PostResponse）。
// 浏览器中无宿主时 isAvailable() 为 false，WebViewBridgeService 不会发起 call。
(function () {
    var bridge = window.webviewBridge = window.webviewBridge || {};
    var pending = {};
    var seq = 0;

    function post(msg) {
        if (window.CefSharp && window.CefSharp.PostMessage) { window.CefSharp.PostMessage(msg); return true; }
        if (window.chrome && window.chrome.webview && window.chrome.webview.postMessage) { window.chrome.webview.postMessage(msg); return true; }
        return false;
    }

    bridge.isAvailable = function () {
        return !!((window.CefSharp && window.CefSharp.PostMessage) || (window.chrome && window.chrome.webview && window.chrome.webview.postMessage));
    };

    // Resolves with the shell's answer as a JSON string. A reply that never comes is left to the
    // .NET side's interop timeout.
    bridge.call = function (action, payload) {
        return new Promise(function (resolve) {
            var requestId = Date.now().toString(36) + '-' + (++seq);
            pending[requestId] = resolve;
            var sent = post(JSON.stringify({ requestId: requestId, action: action, payload: payload == null ? '' : String(payload) }));
            if (!sent) { delete pending[requestId]; resolve(''); }
        });
    };

    bridge.__onShellMessage = function (json) {
        var msg;
        try { msg = typeof json === 'string' ? JSON.parse(json) : json; } catch (e) { return; }
        if (!msg || !msg.requestId || !pending[msg.requestId]) return;
        var resolve = pending[msg.requestId];
        delete pending[msg.requestId];
        resolve(typeof json === 'string' ? json : JSON.stringify(json));
    };
})();
