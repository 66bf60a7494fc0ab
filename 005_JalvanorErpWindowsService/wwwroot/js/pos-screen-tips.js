// 顾客副屏「健康小贴士」轮播（PosScreen 以 ES 模块导入）：画布上逐条显示，圆点指示当前条。
let state = null;

function accentOf(root) {
    const v = root ? getComputedStyle(root).getPropertyValue('--accent').trim() : '';
    return v || '#1d9e6f';
}

function draw() {
    if (!state) return;
    const { canvas, dots, tips, index } = state;
    const ctx = canvas.getContext('2d');
    const w = canvas.width = canvas.clientWidth || 300;
    const h = canvas.height = canvas.clientHeight || 60;
    ctx.clearRect(0, 0, w, h);
    ctx.fillStyle = state.accent;
    ctx.font = '16px sans-serif';
    ctx.textBaseline = 'middle';
    ctx.fillText(tips[index] || '', 8, h / 2, w - 16);
    if (dots) {
        dots.innerHTML = tips.map((_, i) => `<i style="display:inline-block;width:6px;height:6px;margin:0 2px;border-radius:3px;background:${i === index ? state.accent : '#ccc'}"></i>`).join('');
    }
}

export function init(canvas, dots, root, tips) {
    dispose();
    if (!canvas || !tips || tips.length === 0) return;
    state = { canvas, dots, root, tips, index: 0, accent: accentOf(root) };
    draw();
    state.timer = setInterval(() => { state.index = (state.index + 1) % state.tips.length; draw(); }, 8000);
}

export function refreshAccent() {
    if (!state) return;
    state.accent = accentOf(state.root);
    draw();
}

export function dispose() {
    if (state && state.timer) clearInterval(state.timer);
    state = null;
}
