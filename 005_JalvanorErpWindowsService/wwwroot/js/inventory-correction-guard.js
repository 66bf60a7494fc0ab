// inventoryCorrectionGuard: while InventoryCorrectionPreviewPanel applies a correction, the browser asks before the
// page is closed or reloaded (beforeunload); disable takes the prompt away again.
window.inventoryCorrectionGuard = (function () {
    function onBeforeUnload(e) {
        e.preventDefault();
        e.returnValue = '';
        return '';
    }
    return {
        enable: function () { window.addEventListener('beforeunload', onBeforeUnload); },
        disable: function () { window.removeEventListener('beforeunload', onBeforeUnload); }
    };
})();
