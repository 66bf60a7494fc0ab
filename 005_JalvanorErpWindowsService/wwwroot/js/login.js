// Sign-in page: posts the login name and the upper-case MD5 of the password to /api/auth/login; a cashier picks
// their name from /api/auth/cashiers and signs in with /api/auth/pin-login straight to the POS (/pos/main);
// 扫码登录 shows the code of /api/auth/qr-create and follows /api/auth/qr-status until the phone confirms (the
// status call signs the browser in); 动态密码登录 posts the phone's 6-digit code to /api/auth/totp-login.
// 「注册企业」 in the desktop client asks the shell for its register window (OpenRegisterPopup), which hands the
// portal's "registered" message to /api/SysEntpInfo/pull-registered and reloads this page when closed; in a browser
// it opens the portal and hands that message on itself.
(function () {
    'use strict';

    function md5(str) {
        function add(x, y) { var l = (x & 0xffff) + (y & 0xffff); return (((x >> 16) + (y >> 16) + (l >> 16)) << 16) | (l & 0xffff); }
        function rol(n, c) { return (n << c) | (n >>> (32 - c)); }
        function cmn(q, a, b, x, s, t) { return add(rol(add(add(a, q), add(x, t)), s), b); }
        function ff(a, b, c, d, x, s, t) { return cmn((b & c) | (~b & d), a, b, x, s, t); }
        function gg(a, b, c, d, x, s, t) { return cmn((b & d) | (c & ~d), a, b, x, s, t); }
        function hh(a, b, c, d, x, s, t) { return cmn(b ^ c ^ d, a, b, x, s, t); }
        function ii(a, b, c, d, x, s, t) { return cmn(c ^ (b | ~d), a, b, x, s, t); }
        var bytes = new TextEncoder().encode(str), n = bytes.length;
        var words = new Array((((n + 8) >> 6) + 1) * 16).fill(0);
        for (var i = 0; i < n; i++) words[i >> 2] |= bytes[i] << ((i % 4) * 8);
        words[n >> 2] |= 0x80 << ((n % 4) * 8);
        words[words.length - 2] = n * 8;
        var a = 1732584193, b = -271733879, c = -1732584194, d = 271733878;
        var S = [7, 12, 17, 22, 5, 9, 14, 20, 4, 11, 16, 23, 6, 10, 15, 21], fn = [ff, gg, hh, ii];
        for (var k = 0; k < words.length; k += 16) {
            var oa = a, ob = b, oc = c, od = d;
            for (var j = 0; j < 64; j++) {
                var r = j >> 4, idx = r === 0 ? j : r === 1 ? (5 * j + 1) % 16 : r === 2 ? (3 * j + 5) % 16 : (7 * j) % 16;
                var t = Math.floor(Math.abs(Math.sin(j + 1)) * 4294967296) | 0;
                var v = fn[r](a, b, c, d, words[k + idx], S[r * 4 + (j % 4)], t);
                a = d; d = c; c = b; b = v;
            }
            a = add(a, oa); b = add(b, ob); c = add(c, oc); d = add(d, od);
        }
        return [a, b, c, d].map(function (w) {
            var h = '';
            for (var q = 0; q < 4; q++) h += ('0' + ((w >> (q * 8)) & 0xff).toString(16)).slice(-2);
            return h;
        }).join('').toUpperCase();
    }
    window.qwxMd5Upper = md5;

    if (typeof document === 'undefined' || !document.getElementById) return;
    var form = document.getElementById('loginForm');
    if (!form) return;
    var msg = document.getElementById('loginMessage');
    function show(text, ok) { msg.textContent = text || ''; msg.className = ok ? 'login-msg ok' : 'login-msg'; }

    form.addEventListener('submit', async function (e) {
        e.preventDefault();
        var loginName = form.loginName.value.trim(), password = form.password.value;
        if (!loginName) { show('请输入账号'); return; }
        if (!password) { show('请输入密码'); return; }
        show('正在登录…', true);
        try {
            var res = await fetch('/api/auth/login', {
                method: 'POST', credentials: 'same-origin', headers: { 'Content-Type': 'application/json' },
                body: JSON.stringify({ loginName: loginName, password: md5(password) })
            });
            var body = await res.json();
            if (body && body.success) { window.location.href = '/dashboard'; return; }
            show((body && body.message) || ('登录失败 (HTTP ' + res.status + ')'));
        } catch (err) {
            show('登录失败: ' + err.message);
        }
    });

    var pinForm = document.getElementById('pinForm'), pinMsg = document.getElementById('pinMessage');
    fetch('/api/auth/cashiers', { credentials: 'same-origin' }).then(function (r) { return r.json(); }).then(function (list) {
        (list || []).forEach(function (c) { pinForm.loginName.add(new Option(c.userName || c.loginName, c.loginName)); });
    }).catch(function () { });
    pinForm.addEventListener('submit', async function (e) {
        e.preventDefault();
        var pin = pinForm.pin.value;
        pinMsg.className = 'login-msg';
        if (!pin) { pinMsg.textContent = '请输入密码'; return; }
        try {
            var res = await fetch('/api/auth/pin-login', {
                method: 'POST', credentials: 'same-origin', headers: { 'Content-Type': 'application/json' },
                body: JSON.stringify({ loginName: pinForm.loginName.value, pin: md5(pin) })
            });
            var body = await res.json();
            if (body && body.success) { window.location.href = '/pos/main'; return; }
            pinMsg.textContent = (body && body.message) || ('登录失败 (HTTP ' + res.status + ')');
        } catch (err) {
            pinMsg.textContent = '登录失败: ' + err.message;
        }
    });

    var qrImage = document.getElementById('qrImage'), qrMsg = document.getElementById('qrMessage'), qrTimer = null;
    var qrTexts = { Pending: '请用手机端扫码登录', Scanned: '已扫码，请在手机上确认', Expired: '二维码已过期，请刷新二维码' };
    async function qrStart() {
        clearTimeout(qrTimer);
        qrMsg.className = 'login-msg';
        try {
            var body = await (await fetch('/api/auth/qr-create', { method: 'POST', credentials: 'same-origin' })).json();
            if (!body || !body.success) { qrMsg.textContent = (body && body.message) || '生成二维码失败'; return; }
            qrImage.src = body.qrImageData;
            qrPoll(body.sessionId);
        } catch (err) {
            qrMsg.textContent = '生成二维码失败: ' + err.message;
        }
    }
    async function qrPoll(sessionId) {
        try {
            var body = await (await fetch('/api/auth/qr-status/' + encodeURIComponent(sessionId), { credentials: 'same-origin' })).json();
            if (body.status === 'Confirmed') { window.location.href = '/dashboard'; return; }
            qrMsg.textContent = qrTexts[body.status] || body.status;
            qrMsg.className = body.status === 'Expired' ? 'login-msg' : 'login-msg ok';
            if (body.status !== 'Expired') qrTimer = setTimeout(function () { qrPoll(sessionId); }, 2000);
        } catch (err) {
            qrMsg.textContent = '查询扫码状态失败: ' + err.message;
        }
    }
    document.getElementById('qrRefresh').addEventListener('click', function (e) { e.preventDefault(); qrStart(); });
    qrStart();

    var totpForm = document.getElementById('totpForm'), totpMsg = document.getElementById('totpMessage');
    totpForm.addEventListener('submit', async function (e) {
        e.preventDefault();
        totpMsg.className = 'login-msg';
        try {
            var res = await fetch('/api/auth/totp-login', {
                method: 'POST', credentials: 'same-origin', headers: { 'Content-Type': 'application/json' },
                body: JSON.stringify({ loginName: totpForm.loginName.value.trim(), totpCode: totpForm.totpCode.value.trim() })
            });
            var body = await res.json();
            if (body && body.success) { window.location.href = '/dashboard'; return; }
            totpMsg.textContent = (body && body.message) || ('登录失败 (HTTP ' + res.status + ')');
        } catch (err) {
            totpMsg.textContent = '登录失败: ' + err.message;
        }
    });

    var reg = document.getElementById('registerLink');
    var portal = (form.dataset.portal || '').replace(/\/+$/, '');
    reg.addEventListener('click', async function (e) {
        e.preventDefault();
        var url = portal + '/register?tenantId=' + encodeURIComponent(form.dataset.tenant || '') + '&machineCode=';
        if (window.webviewBridge && window.webviewBridge.isAvailable()) {
            var answer = JSON.parse((await window.webviewBridge.call('OpenRegisterPopup', JSON.stringify({ Url: url, TenantId: form.dataset.tenant || '' }))) || '{}');
            var opened = answer.success && answer.payload ? JSON.parse(answer.payload) : null;
            if (!opened || !opened.Opened) show('打开注册窗口失败: ' + ((opened && opened.Error) || answer.error || ''));
            return;
        }
        window.open(url, 'qwxRegister', 'width=520,height=680');
    });
    window.addEventListener('message', async function (e) {
        if (!portal || e.origin !== new URL(portal).origin) return;
        var data = e.data;
        if (typeof data === 'string') { try { data = JSON.parse(data); } catch (err) { return; } }
        if (!data || String(data.action).toLowerCase() !== 'registered') return;
        show('正在同步企业注册信息…', true);
        try {
            var res = await fetch('/api/SysEntpInfo/pull-registered', {
                method: 'POST', credentials: 'same-origin', headers: { 'Content-Type': 'application/json' },
                body: JSON.stringify({ TenantId: data.tenantId || '', Mobile: data.mobile || '', VerifyCode: data.verifyCode || '' })
            });
            var body = await res.json().catch(function () { return null; });
            if (res.ok) show('企业注册完成，请登录', true);
            else show('同步企业注册信息失败: ' + ((body && (body.message || body.msg || body.error)) || ('HTTP ' + res.status)));
        } catch (err) {
            show('同步企业注册信息失败: ' + err.message);
        }
    });
})();
