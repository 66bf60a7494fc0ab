// Temperature/humidity batch entry (QualityTempHumidityBatch): keeps the header rows in view while the page scrolls
// past the table, and moves between the cells (data-r = row, data-c = column) with Enter and the arrow keys.
const attached = new WeakMap();

export function attach(wrap) {
    if (!wrap) return;
    const onScroll = () => {
        const table = wrap.querySelector('table');
        if (!table) return;
        const head = table.tHead ? table.tHead.offsetHeight : 0;
        const shift = Math.max(0, Math.min(-wrap.getBoundingClientRect().top, table.offsetHeight - head));
        wrap.querySelectorAll('thead th').forEach(th => th.style.transform = shift ? `translateY(${shift}px)` : '');
    };
    const onKey = e => {
        const cell = e.target;
        if (!(cell instanceof HTMLInputElement) || cell.dataset.r === undefined) return;
        const r = Number(cell.dataset.r), cols = [...cell.closest('tr').querySelectorAll('input[data-c]')];
        const i = cols.indexOf(cell);
        const at = (row, col) => col && wrap.querySelector(`input[data-r="${row}"][data-c="${col.dataset.c}"]`);
        let next = null;
        if (e.key === 'Enter' || e.key === 'ArrowDown') next = at(r + 1, cell);
        else if (e.key === 'ArrowUp') next = at(r - 1, cell);
        else if (e.key === 'ArrowRight' && cell.selectionStart === cell.value.length) next = cols[i + 1];
        else if (e.key === 'ArrowLeft' && cell.selectionEnd === 0) next = cols[i - 1];
        if (!next) return;
        e.preventDefault();
        next.focus();
        next.select();
    };
    document.addEventListener('scroll', onScroll, true);
    wrap.addEventListener('keydown', onKey);
    attached.set(wrap, { onScroll, onKey });
}

export function detach(wrap) {
    const handlers = wrap && attached.get(wrap);
    if (!handlers) return;
    document.removeEventListener('scroll', handlers.onScroll, true);
    wrap.removeEventListener('keydown', handlers.onKey);
    attached.delete(wrap);
}
