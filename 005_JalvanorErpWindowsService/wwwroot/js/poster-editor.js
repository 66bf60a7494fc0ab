// Poster editor for the promotion poster page (PosterCreate): a Fabric.js canvas the page drives through
// PosterEditor.*, the coupon groups of PosterPromoElements.*, and PosterDownload.saveBase64 for the export.
// A template object bound to a template field carries `dynamicKey` (the field's Key); a coupon group carries
// `groupTag` ("promoCoupons-N"). Both are kept in the canvas JSON.
(function () {
    var EXTRA = ['dynamicKey', 'groupTag'];
    var canvas = null, dotNet = null, history = [], future = [], restoring = false;

    function isText(o) { return o && (o.type === 'textbox' || o.type === 'text' || o.type === 'i-text'); }
    function json() { return JSON.stringify(canvas.toJSON(EXTRA)); }
    function snapshot() {
        if (restoring || !canvas) return;
        history.push(json());
        if (history.length > 50) history.shift();
        future = [];
        if (dotNet) dotNet.invokeMethodAsync('OnCanvasChanged', '[]');
    }
    function restore(state) {
        restoring = true;
        canvas.loadFromJSON(state, function () { canvas.renderAll(); restoring = false; if (dotNet) dotNet.invokeMethodAsync('OnCanvasChanged', '[]'); });
    }
    function props(o) {
        var t = isText(o) ? o : null;
        return JSON.stringify({
            type: o.type, text: t ? t.text : '', fontSize: t ? t.fontSize : 24, fontWeight: t ? String(t.fontWeight) : 'normal',
            fontStyle: t ? t.fontStyle : 'normal', underline: t ? !!t.underline : false, fill: typeof o.fill === 'string' ? o.fill : '#333333',
            textAlign: t ? t.textAlign : 'left', groupTag: o.groupTag || (o.group && o.group.groupTag) || ''
        });
    }
    function onSelect() {
        var o = canvas.getActiveObject();
        if (o && dotNet) dotNet.invokeMethodAsync('OnSelectionChanged', props(o));
    }
    function eachObject(list, fn) {
        list.forEach(function (o) { fn(o); if (o.getObjects) eachObject(o.getObjects(), fn); });
    }

    window.PosterEditor = {
        init: function (canvasId, width, height, dotNetRef) {
            if (canvas) canvas.dispose();
            dotNet = dotNetRef; history = []; future = [];
            canvas = new fabric.Canvas(canvasId, { width: width, height: height, backgroundColor: '#ffffff', preserveObjectStacking: true });
            canvas.on('selection:created', onSelect);
            canvas.on('selection:updated', onSelect);
            canvas.on('selection:cleared', function () { if (dotNet) dotNet.invokeMethodAsync('OnSelectionCleared'); });
            canvas.on('object:modified', snapshot);
            canvas.on('text:changed', snapshot);
        },
        loadJSON: function (templateJson) {
            return new Promise(function (resolve) {
                restoring = true;
                canvas.loadFromJSON(templateJson, function () { canvas.renderAll(); restoring = false; history = [json()]; future = []; resolve(); });
            });
        },
        setDynamicValue: function (key, value) {
            var changed = false;
            eachObject(canvas.getObjects(), function (o) {
                if (o.dynamicKey === key && isText(o) && o.text !== value) { o.set('text', value == null ? '' : String(value)); changed = true; }
            });
            if (changed) { canvas.requestRenderAll(); snapshot(); }
        },
        getDynamicValues: function () {
            var values = {};
            eachObject(canvas.getObjects(), function (o) { if (o.dynamicKey && isText(o)) values[o.dynamicKey] = o.text; });
            return JSON.stringify(values);
        },
        toJSON: function () { return json(); },
        undo: function () { if (history.length > 1) { future.push(history.pop()); restore(history[history.length - 1]); } },
        redo: function () { if (future.length) { var s = future.pop(); history.push(s); restore(s); } },
        deleteSelected: function () {
            canvas.getActiveObjects().forEach(function (o) { canvas.remove(o); });
            canvas.discardActiveObject(); canvas.requestRenderAll(); snapshot();
        },
        updateSelectedProp: function (key, value) {
            var o = canvas.getActiveObject();
            if (!o) return;
            o.set(key, value); canvas.requestRenderAll(); snapshot();
        },
        measureElement: function (id) {
            var e = document.getElementById(id);
            return e ? [e.clientWidth, e.clientHeight] : [0, 0];
        },
        dispose: function () { if (canvas) canvas.dispose(); canvas = null; dotNet = null; history = []; future = []; }
    };

    var groupNo = 0;
    function couponGroups() { return canvas ? canvas.getObjects().filter(function (o) { return (o.groupTag || '').indexOf('promoCoupons') === 0; }) : []; }

    window.PosterPromoElements = {
        // One group: the headline and one ticket (big text over small text) per tier, laid out in a row.
        insertCoupons: function (couponsJson, headline) {
            if (!canvas) return '';
            var coupons = JSON.parse(couponsJson || '[]'), w = 200, h = 110, gap = 20, items = [];
            items.push(new fabric.Text(headline || '', { left: 0, top: 0, fontSize: 30, fontWeight: 'bold', fill: '#c62828' }));
            coupons.forEach(function (c, i) {
                var x = i * (w + gap);
                items.push(new fabric.Rect({ left: x, top: 50, width: w, height: h, rx: 10, ry: 10, fill: '#fff3e0', stroke: '#e65100', strokeWidth: 2 }));
                items.push(new fabric.Text(c.big || '', { left: x + w / 2, top: 62, originX: 'center', fontSize: 40, fontWeight: 'bold', fill: '#e65100' }));
                items.push(new fabric.Text(c.small || '', { left: x + w / 2, top: 120, originX: 'center', fontSize: 20, fill: '#6d4c41' }));
            });
            var tag = 'promoCoupons-' + (++groupNo);
            var group = new fabric.Group(items, { left: 40, top: canvas.getHeight() - 240 });
            group.groupTag = tag;
            canvas.add(group); canvas.setActiveObject(group); canvas.requestRenderAll(); snapshot(); onSelect();
            return tag;
        },
        removeCouponGroup: function (tag) {
            couponGroups().forEach(function (o) { if (o.groupTag === tag) canvas.remove(o); });
            canvas.discardActiveObject(); canvas.requestRenderAll(); snapshot();
            return couponGroups().length;
        },
        getGroupCount: function () { return couponGroups().length; }
    };

    window.PosterDownload = {
        saveBase64: function (fileName, base64, mime) {
            var a = document.createElement('a');
            a.href = 'data:' + (mime || 'application/octet-stream') + ';base64,' + base64;
            a.download = fileName;
            document.body.appendChild(a); a.click(); a.remove();
        }
    };
})();
