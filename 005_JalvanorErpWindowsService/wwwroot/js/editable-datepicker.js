// Forwards text typed into an AntDesign DatePicker to EditableDatePicker.CommitTextAsync (on Enter or leaving the box).
const attached = new WeakMap();

export function attach(wrapper, dotnet) {
    if (!wrapper) return;
    const commit = e => {
        if (e.type === 'keydown' && e.key !== 'Enter') return;
        if (e.target instanceof HTMLInputElement) dotnet.invokeMethodAsync('CommitTextAsync', e.target.value);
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
