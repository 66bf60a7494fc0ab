// Forwards text typed into either box of an AntDesign RangePicker to DateRangePicker.CommitRangeTextAsync(index, text).
const attached = new WeakMap();

export function attach(wrapper, dotnet) {
    if (!wrapper) return;
    const commit = e => {
        if (e.type === 'keydown' && e.key !== 'Enter') return;
        if (!(e.target instanceof HTMLInputElement)) return;
        const index = Array.from(wrapper.querySelectorAll('input')).indexOf(e.target);
        if (index === 0 || index === 1) dotnet.invokeMethodAsync('CommitRangeTextAsync', index, e.target.value);
    };
    wrapper.addEventListener('keydown', commit, true);
    wrapper.addEventListener('focusout', commit, true);
    attached.set(wrapper, commit);
}

export function detach(wrapper) {
    const commit = wrapper && attached.get(wrapper);
    if (!commit) return;
    wrapper.removeEventListener('keydown', commit, true);
    wrapper.removeEventListener('focusout', commit, true);
    attached.delete(wrapper);
}
