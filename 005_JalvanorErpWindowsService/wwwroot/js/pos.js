// 收银台页面脚本：按 1920 设计宽度缩放（壳内由 CefSharp ZoomLevel 负责，这里不再缩放）、提示音。
(function () {
    var onResize = null;

    function apply() {
        document.documentElement.style.zoom = String(Math.min(1, window.innerWidth / 1920));
    }

    window.posZoom = {
        enable: function () {
            if (window.CefSharp || onResize) return;
            onResize = apply;
            window.addEventListener('resize', onResize);
            apply();
        },
        disable: function () {
            if (!onResize) return;
            window.removeEventListener('resize', onResize);
            onResize = null;
            document.documentElement.style.zoom = '';
        }
    };

    // 提示音：WebAudio 短音，频率/时长按用途区分
    var ctx = null;
    function tone(freq, ms, times) {
        try {
            ctx = ctx || new (window.AudioContext || window.webkitAudioContext)();
            for (var i = 0; i < (times || 1); i++) {
                var start = ctx.currentTime + i * (ms / 1000 + 0.06);
                var osc = ctx.createOscillator(), gain = ctx.createGain();
                osc.frequency.value = freq;
                gain.gain.value = 0.15;
                osc.connect(gain); gain.connect(ctx.destination);
                osc.start(start); osc.stop(start + ms / 1000);
            }
        } catch (e) { }
    }

    window.PosAudio = {
        scanSuccess: function () { tone(1200, 80); },
        scanFail: function () { tone(300, 180, 2); },
        error: function () { tone(250, 300); },
        expiryWarning: function () { tone(700, 150, 2); },
        hangOrder: function () { tone(900, 120); },
        itemRemoved: function () { tone(500, 100); }
    };
})();
