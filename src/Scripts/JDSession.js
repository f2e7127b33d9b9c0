// Cada janela tem seu próprio JDSession (guardado em window.name): uma URL sem ele é recarregada com o da janela.
(function () {
    var atual = /[?&]JDSession=([^&#]*)/.exec(location.search);
    if (atual) {
        window.name = 'JDSession=' + atual[1];
        return;
    }
    var valor = window.name.indexOf('JDSession=') === 0 ? window.name.substring(10) : '';
    if (!valor) {
        valor = new Date().getTime().toString(36) + Math.random().toString(36).substring(2, 8);
        window.name = 'JDSession=' + valor;
    }
    location.replace(location.pathname + location.search + (location.search ? '&' : '?') + 'JDSession=' + valor + location.hash);
})();
