// Browser side of the pages' JS interop: the hotkey listener (Home, Einstellungen) and the
// window width (Kalender).
window.keyListener = {
    dotNetRef: null,
    // One keydown listener for the document; each call only swaps the reference it reports to.
    initialize: function (dotNetRef) {
        if (this.dotNetRef === null) {
            document.addEventListener("keydown", e => {
                // A modifier pressed alone is no combination, so it is not reported.
                if (["Control", "Shift", "Alt", "Meta"].includes(e.key)) return;
                this.dotNetRef.invokeMethodAsync("OnKeyPressed",
                    { ctrl: e.ctrlKey, shift: e.shiftKey, alt: e.altKey, key: e.key });
            });
        }
        this.dotNetRef = dotNetRef;
    }
};

window.registerResizeCallback = function (dotNetRef) {
    const onResize = () => dotNetRef.invokeMethodAsync("UpdateWindowWidth", window.innerWidth)
        // Kalender releases its reference when it is left; its listener goes with it.
        .catch(() => window.removeEventListener("resize", onResize));
    window.addEventListener("resize", onResize);
};

window.getWindowWidth = function () {
    return window.innerWidth;
};
