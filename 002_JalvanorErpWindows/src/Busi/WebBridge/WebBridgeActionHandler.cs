/*
 * Base class for bridge actions that turn a JSON request message into a typed call and a message
 * reply. The explicit Handle checks that the host is alive and deserialises Payload into TInput,
 * with an empty payload giving a new TInput. It then calls the subclass Handle and serialises the
 * result as the success payload. A null result, a disposed object or a cross-thread error all
 * become a "cancelled" failure; any other exception's message becomes the error text.
 */
using System;
using Jalvanor.Erp.Models.Dtos;
using Newtonsoft.Json;

namespace Jalvanor.Erp.Windows.Busi.WebBridge
{
    public abstract class WebBridgeActionHandler<TInput, TResult> : IWebBridgeActionHandler
        where TInput : class, new()
        where TResult : class
    {
        /// <summary>
        /// 动作名称
        /// </summary>
        public abstract string ActionName { get; }

        /// <summary>
        /// 处理请求
        /// </summary>
        /// <param name="input"></param>
        /// <param name="owner"></param>
        /// <returns></returns>
        protected abstract TResult Handle(TInput input, IShellHost owner);

        WebViewBridgeMessage IWebBridgeActionHandler.Handle(WebViewBridgeMessage request, IShellHost owner)
        {
            try
            {
                // A null owner is allowed and passed through to Handle. Only a non-null host that
                // is no longer alive is rejected.
                if (owner != null && !owner.IsAlive)
                {
                    return WebViewBridgeMessage.Fail(request.RequestId, ActionName, "宿主窗口已关闭");
                }

                var input = !string.IsNullOrEmpty(request.Payload)
                    ? JsonConvert.DeserializeObject<TInput>(request.Payload)
                    : new TInput();
                // The JSON literal null deserialises to null, so this fallback guarantees Handle
                // never receives a null input.
                input = input ?? new TInput();

                var result = Handle(input, owner);
                if (result == null)
                {
                    return WebViewBridgeMessage.Fail(request.RequestId, ActionName, "cancelled");
                }

                var payload = JsonConvert.SerializeObject(result);
                return WebViewBridgeMessage.Ok(request.RequestId, ActionName, payload);
            }
            catch (ObjectDisposedException)
            {
                return WebViewBridgeMessage.Fail(request.RequestId, ActionName, "cancelled");
            }
            catch (InvalidOperationException ex) when (ex.Message.Contains("cross-thread") || ex.Message.Contains("跨线程"))
            {
                return WebViewBridgeMessage.Fail(request.RequestId, ActionName, "cancelled");
            }
            catch (Exception ex)
            {
                return WebViewBridgeMessage.Fail(request.RequestId, ActionName, ex.Message);
            }
        }
    }
}
