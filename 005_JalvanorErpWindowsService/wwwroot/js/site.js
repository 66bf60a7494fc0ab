// Globals the shell layout, shared components, dashboard and sign-in pages call through IJSRuntime.
(function () {
    'use strict';

    // ── 登录态跳转 ──
    window.authNavigate = function (url) { window.location.href = url; };
    window.authLogout = async function () {
        try { await fetch('/api/auth/logout', { method: 'POST', credentials: 'same-origin' }); } catch (e) { }
        window.location.href = '/login';
    };

    // ── SaaS 商户 cookie（MerchantResolutionMiddleware 读取） ──
    var merchantCookie = 'ralnelia_merchant';
    window.saasSetMerchantCookie = function (merchantId) {
        document.cookie = merchantCookie + '=' + encodeURIComponent(merchantId || '') + '; path=/; max-age=' + (365 * 24 * 3600) + '; samesite=lax';
    };
    window.saasGetMerchantCookie = function () {
        var m = document.cookie.match(new RegExp('(?:^|; )' + merchantCookie + '=([^;]*)'));
        return m ? decodeURIComponent(m[1]) : '';
    };
    window.saasCopyText = async function (text) {
        try { await navigator.clipboard.writeText(text); return true; } catch (e) { }
        try {
            var ta = document.createElement('textarea');
            ta.value = text; document.body.appendChild(ta); ta.select();
            var ok = document.execCommand('copy'); document.body.removeChild(ta); return ok;
        } catch (e) { return false; }
    };

    // ── 壳程序桥接（WPF 壳内有 CefSharp.PostMessage，浏览器中无宿主时不发送） ──
    window.webviewBridge = window.webviewBridge || {};
    window.webviewBridge.notify = function (action, payload) {
        var msg = JSON.stringify({ requestId: '', action: action, payload: payload == null ? '' : String(payload) });
        if (window.CefSharp && window.CefSharp.PostMessage) window.CefSharp.PostMessage(msg);
        else if (window.chrome && window.chrome.webview && window.chrome.webview.postMessage) window.chrome.webview.postMessage(msg);
    };

    // ── 标签栏横向滚动 ──
    var tabState = new WeakMap();
    window.qwxTabBar = {
        init: function (strip, dotnet) {
            if (!strip) return;
            var state = { dotnet: dotnet, last: '', onScroll: function () { window.qwxTabBar.measure(strip); } };
            state.onResize = state.onScroll;
            strip.addEventListener('scroll', state.onScroll, { passive: true });
            window.addEventListener('resize', state.onResize);
            tabState.set(strip, state);
            window.qwxTabBar.measure(strip);
        },
        measure: function (strip) {
            var state = strip && tabState.get(strip);
            if (!state) return;
            var overflow = strip.scrollWidth > strip.clientWidth + 1;
            var canLeft = overflow && strip.scrollLeft > 0;
            var canRight = overflow && strip.scrollLeft + strip.clientWidth < strip.scrollWidth - 1;
            var key = overflow + '|' + canLeft + '|' + canRight;
            if (key === state.last) return;
            state.last = key;
            state.dotnet.invokeMethodAsync('OnScrollState', overflow, canLeft, canRight);
        },
        scrollActiveIntoView: function (strip) {
            var active = strip && strip.querySelector('.tab-item.active');
            if (active) active.scrollIntoView({ block: 'nearest', inline: 'nearest' });
            window.qwxTabBar.measure(strip);
        },
        scrollByDir: function (strip, dir) {
            if (strip) strip.scrollBy({ left: dir * Math.max(120, strip.clientWidth * 0.8), behavior: 'smooth' });
        },
        dispose: function (strip) {
            var state = strip && tabState.get(strip);
            if (!state) return;
            strip.removeEventListener('scroll', state.onScroll);
            window.removeEventListener('resize', state.onResize);
            tabState.delete(strip);
        }
    };

    // ── 下拉选择：点击外部关闭 ──
    var entitySelects = {};
    window.entitySelectInterop = {
        register: function (id, dotnet, control) {
            window.entitySelectInterop.unregister(id);
            var handler = function (e) {
                if (control && control.contains(e.target)) return;
                dotnet.invokeMethodAsync('CloseFromJs');
            };
            document.addEventListener('mousedown', handler, true);
            entitySelects[id] = handler;
        },
        unregister: function (id) {
            var handler = entitySelects[id];
            if (handler) document.removeEventListener('mousedown', handler, true);
            delete entitySelects[id];
        }
    };

    // ── 工作台：时钟与简易图表（条形图，数据来自 Dashboard） ──
    var clockTimer = null;
    var weekdays = ['日', '一', '二', '三', '四', '五', '六'];
    function pad(n) { return (n < 10 ? '0' : '') + n; }
    function el(id) { return document.getElementById(id); }
    function esc(s) { var d = document.createElement('div'); d.textContent = s == null ? '' : String(s); return d.innerHTML; }
    function bars(id, items, unit) {
        var box = el(id);
        if (!box) return;
        items = items || [];
        if (items.length === 0) { box.innerHTML = '<div class="qwx-chart-empty">暂无数据</div>'; return; }
        var max = Math.max.apply(null, items.map(function (i) { return Math.abs(i.value) || 0; })) || 1;
        box.innerHTML = '<div class="qwx-bars">' + items.map(function (i) {
            var w = Math.round((Math.abs(i.value) || 0) / max * 100);
            return '<div class="qwx-bar-row" title="' + esc(i.title || i.name) + '"><span class="qwx-bar-name">' + esc(i.name) +
                '</span><span class="qwx-bar-track"><span class="qwx-bar" style="width:' + w + '%;' + (i.color ? 'background:' + esc(i.color) : '') +
                '"></span></span><span class="qwx-bar-value">' + esc((Math.round(i.value * 100) / 100) + (unit || '')) + '</span></div>';
        }).join('') + '</div>';
    }
    window.dashboardCharts = {
        startClock: function (timeId, dateId) {
            var tick = function () {
                var now = new Date(), t = el(timeId), d = el(dateId);
                if (t) t.textContent = pad(now.getHours()) + ':' + pad(now.getMinutes()) + ':' + pad(now.getSeconds());
                if (d) d.textContent = now.getFullYear() + '-' + pad(now.getMonth() + 1) + '-' + pad(now.getDate()) + ' 星期' + weekdays[now.getDay()];
            };
            if (clockTimer) clearInterval(clockTimer);
            tick();
            clockTimer = setInterval(tick, 1000);
        },
        renderSalesTrend: function (id, data) {
            var labels = (data && data.labels) || [];
            bars(id, labels.map(function (l, i) {
                return { name: l, value: (data.amounts || [])[i] || 0, title: l + ' ' + ((data.counts || [])[i] || 0) + '笔' };
            }), '');
        },
        renderTopGoods: function (id, data) { bars(id, data && data.items); },
        renderCategory: function (id, data) { bars(id, data && data.items); },
        renderPayment: function (id, data) { bars(id, data && data.items); },
        renderInventoryRadar: function (id, data) {
            data = data || {};
            bars(id, [
                { name: '周转', value: data.turnover || 0 }, { name: '动销广度', value: data.salesBreadth || 0 },
                { name: '效期', value: data.expiry || 0 }, { name: '库存水位', value: data.stockLevel || 0 },
                { name: '活跃度', value: data.activity || 0 }, { name: '追溯覆盖', value: data.traceCoverage || 0 }
            ], '分');
        },
        renderTraceGauge: function (id, data) {
            var box = el(id);
            if (!box) return;
            var rate = Math.max(0, Math.min(100, (data && data.rate) || 0));
            box.innerHTML = '<div class="qwx-gauge"><div class="qwx-gauge-value">' + (Math.round(rate * 10) / 10) +
                '%</div><div class="qwx-bar-track"><span class="qwx-bar" style="width:' + rate + '%"></span></div></div>';
        },
        showLeavingOverlay: function () {
            document.querySelectorAll('.qwx-bars, .qwx-gauge').forEach(function (n) { n.classList.add('qwx-leaving'); });
        },
        disposeAll: function () {
            document.querySelectorAll('.qwx-bars, .qwx-gauge, .qwx-chart-empty').forEach(function (n) { n.remove(); });
        }
    };
})();
