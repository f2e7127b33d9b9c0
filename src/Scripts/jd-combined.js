// Funções de cliente das páginas e controles de IXTEREN.Navigation.

function JDAlert(mensagem) {
    alert(mensagem);
}

// Postback dos botões: valida o grupo quando pedido e não deixa um segundo postback sair enquanto um está em curso.
var jdPostBackEmCurso = false;

function FazPostBack(controle, postBack, causaValidacao, grupo) {
    if (causaValidacao && typeof Page_ClientValidate === 'function' && !Page_ClientValidate(grupo === null ? '' : grupo)) {
        ValidatorOnSubmit();
        return false;
    }
    if (jdPostBackEmCurso)
        return false;
    jdPostBackEmCurso = true;
    postBack();
    return false;
}

function RegistrarAjaxPostBack() {
    if (typeof Sys !== 'undefined' && Sys.WebForms)
        Sys.WebForms.PageRequestManager.getInstance().add_endRequest(function () { jdPostBackEmCurso = false; });
}

// Enter passa ao próximo campo, como o Tab.
function SkipTab(evento) {
    var alvo = evento.target || evento.srcElement;
    if (evento.keyCode !== 13 || alvo.tagName === 'TEXTAREA' || !alvo.form)
        return;
    var campos = Array.prototype.filter.call(alvo.form.elements, function (c) {
        return !c.disabled && c.type !== 'hidden' && c.offsetParent !== null;
    });
    var i = campos.indexOf(alvo);
    if (i >= 0 && i + 1 < campos.length)
        campos[i + 1].focus();
    evento.preventDefault();
}

// Guarda o campo que tem o foco (FocuUpdPnl.js o devolve depois de um UpdatePanel).
function chpsq(campo) {
    window.jdCampoFoco = campo.id;
}

// Tecla digitada num keypress, ou null para teclas de controle.
function jdTecla(evento) {
    var tecla = evento.key !== undefined ? evento.key : String.fromCharCode(evento.which || evento.keyCode);
    return tecla.length === 1 && !evento.ctrlKey && !evento.metaKey ? tecla : null;
}

function jdBloquear(evento) {
    evento.preventDefault();
    return false;
}

function FormataFloat(campo, evento, casas, tamanho) {
    var tecla = jdTecla(evento);
    if (tecla === null)
        return true;
    if (tamanho > 0 && campo.value.length >= tamanho)
        return jdBloquear(evento);
    if (/\d/.test(tecla) || (tecla === ',' && casas > 0 && campo.value.indexOf(',') < 0) || (tecla === '-' && campo.value === ''))
        return true;
    return jdBloquear(evento);
}

// Número com a vírgula decimal e casas decimais completas, sem separador de milhar.
function FormataNumero(valor, casas, tamanho) {
    if (valor === '' || valor === '-')
        return '';
    var negativo = valor.charAt(0) === '-' ? '-' : '';
    var partes = valor.replace('-', '').split(',');
    var inteiro = partes[0].replace(/^0+(?=\d)/, '') || '0';
    var decimal = (partes[1] || '').substring(0, casas);
    while (decimal.length < casas)
        decimal += '0';
    return negativo + inteiro + (casas > 0 ? ',' + decimal : '');
}

function L_OnlyNrAux(valor, extra) {
    var texto = '';
    for (var i = 0; i < valor.length; i++) {
        var c = valor.charAt(i);
        if (/\d/.test(c) || extra.indexOf(c) >= 0 || (c === '-' && texto === ''))
            texto += c;
    }
    return texto;
}

function FormataNumber(campo, evento) {
    var tecla = jdTecla(evento);
    return tecla === null || /\d/.test(tecla) ? true : jdBloquear(evento);
}

function L_OnlyNr(valor) {
    return valor.replace(/\D/g, '');
}

// Máscara: 9 é um dígito, qualquer outro caractere é fixo e entra sozinho.
function FormataMask(campo, evento, mascara) {
    var tecla = jdTecla(evento);
    if (tecla === null)
        return true;
    var valor = campo.value;
    while (valor.length < mascara.length && mascara.charAt(valor.length) !== '9' && mascara.charAt(valor.length) !== tecla)
        valor += mascara.charAt(valor.length);
    if (valor.length >= mascara.length || (mascara.charAt(valor.length) === '9' && !/\d/.test(tecla)))
        return jdBloquear(evento);
    campo.value = valor;
    return true;
}

function L_OnlyNrDT(valor) {
    var texto = valor.replace(/[^\d\/]/g, '');
    return /^\d{8}$/.test(texto) ? AplicaMask(texto, '99/99/9999') : texto;
}

function FormataUpperCase(campo, evento) {
    setTimeout(function () { campo.value = campo.value.toUpperCase(); }, 0);
    return true;
}

function AplicaMask(valor, mascara) {
    var digitos = L_OnlyNr(valor), texto = '', j = 0;
    for (var i = 0; i < mascara.length && j < digitos.length; i++)
        texto += mascara.charAt(i) === '9' ? digitos.charAt(j++) : mascara.charAt(i);
    return texto;
}

function L_StrToStrZ(valor, tamanho) {
    while (valor.length < tamanho)
        valor = '0' + valor;
    return valor;
}

function FormataHora(valor, mascara) {
    var digitos = L_OnlyNr(valor);
    return digitos === '' ? '' : AplicaMask(L_StrToStrZ(digitos, 4), mascara);
}

// Listas duplas (JDDualList).
function jdOrdenar(lista) {
    var itens = Array.prototype.slice.call(lista.options).sort(function (a, b) { return a.text.localeCompare(b.text); });
    for (var i = 0; i < itens.length; i++)
        lista.appendChild(itens[i]);
}

function jdMover(origem, destino, ordenarOrigem, ordenarDestino, todos) {
    var itens = Array.prototype.filter.call(origem.options, function (o) { return todos || o.selected; });
    for (var i = 0; i < itens.length; i++) {
        itens[i].selected = false;
        destino.appendChild(itens[i]);
    }
    if (ordenarOrigem)
        jdOrdenar(origem);
    if (ordenarDestino)
        jdOrdenar(destino);
}

function MoveSelect(origem, destino, ordenarOrigem, ordenarDestino) {
    jdMover(origem, destino, ordenarOrigem, ordenarDestino, false);
}

function MoveAll(origem, destino, ordenarOrigem, ordenarDestino) {
    jdMover(origem, destino, ordenarOrigem, ordenarDestino, true);
}

function MoveItemUp(lista) {
    var i = lista.selectedIndex;
    if (i > 0)
        lista.insertBefore(lista.options[i], lista.options[i - 1]);
}

function MoveItemDown(lista) {
    var i = lista.selectedIndex;
    if (i >= 0 && i < lista.options.length - 1)
        lista.insertBefore(lista.options[i + 1], lista.options[i]);
}

// Uma linha por item, valor \ texto, como JDListBoxInt.LoadPostData lê.
function BuildItemList(lista) {
    return Array.prototype.map.call(lista.options, function (o) { return o.value + '\\' + o.text; }).join('\r\n');
}
