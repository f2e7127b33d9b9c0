// Depois da atualização de um UpdatePanel, devolve o foco ao campo que o tinha (chpsq).
if (typeof Sys !== 'undefined' && Sys.WebForms) {
    Sys.WebForms.PageRequestManager.getInstance().add_endRequest(function () {
        var campo = window.jdCampoFoco ? document.getElementById(window.jdCampoFoco) : null;
        if (campo) campo.focus();
    });
}
