// 共用脚本：提交命令并显示服务器的应答；登录后的页面每 3 秒发送 idel 保持会话
function post(data, done) {
    var body = Object.keys(data).map(function (k) { return encodeURIComponent(k) + '=' + encodeURIComponent(data[k]); });
    var xhr = new XMLHttpRequest();
    xhr.open('POST', '/', true);
    xhr.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded');
    xhr.onload = function () {
        var r;
        try { r = JSON.parse(xhr.responseText); } catch (e) { r = { msg: xhr.responseText }; }
        if (done) done(r, xhr.responseText);
    };
    xhr.send(body.join('&'));
}

function show(text) {
    document.getElementById('out').textContent = text;
}

// 表单的每个有名字的输入框作为一个参数
function send(form, done) {
    var data = {};
    for (var i = 0; i < form.elements.length; i++) {
        var e = form.elements[i];
        if (e.name) data[e.name] = e.type == 'checkbox' ? String(e.checked) : e.value;
    }
    post(data, function (r, text) { show(text); if (done) done(r); });
    return false;
}

function cookie(name, value) {
    document.cookie = name + '=' + encodeURIComponent(value) + '; path=/';
}

function setCookies(form) {
    for (var i = 0; i < form.elements.length; i++) {
        if (form.elements[i].name) cookie(form.elements[i].name, form.elements[i].value);
    }
    show(document.cookie);
    return false;
}

// 每个参数 "命令:字段 字段=默认值 ..." 生成一个表单
function forms() {
    for (var i = 0; i < arguments.length; i++) {
        var parts = arguments[i].split(':');
        var html = '<form onsubmit="return send(this)"><input type="hidden" name="cmd" value="' + parts[0] + '"><b>' + parts[0] + '</b> ';
        (parts[1] || '').split(' ').forEach(function (f) {
            var kv = f.split('=');
            if (kv[0]) html += '<input name="' + kv[0] + '" placeholder="' + kv[0] + '" value="' + (kv[1] || '') + '"> ';
        });
        document.write(html + '<button>OK</button></form>');
    }
}

// 预案保存在后台进行，查询进度直到 OK
function progress(form) {
    return send(form, function () {
        var timer = setInterval(function () {
            post({ cmd: 'adddoitProcess' }, function (r) { show(r.msg); if (r.msg == 'OK' || r.state == 'ng') clearInterval(timer); });
        }, 500);
    });
}

if (!window.loginPage) {
    setInterval(function () {
        post({ cmd: 'idel' }, function (r) {
            if (r.state == 'ng') location = '/';
            else if (r.msg == 'boot') alert('<%=开机完成>');
        });
    }, 3000);
    // 切换页面时暂停空闲计时，下一个页面的 idel 重新开始计时
    window.addEventListener('pagehide', function () { navigator.sendBeacon('/', 'cmd=idelpause'); });
}

// 登录后的首页：标题、本用户组的菜单、退出
function menu() {
    document.write('<h3 id="title"></h3><ul id="menu"></ul><button onclick="post({ cmd: \'logout\' }, function () { location = \'/\'; })"><%=退出></button>');
    post({ cmd: 'title' }, function (r) { document.getElementById('title').textContent = r.msg; });
    post({ cmd: 'menulist' }, function (r) {
        r.Data.forEach(function (m) { document.getElementById('menu').innerHTML += '<li><a href="' + m.Url + '">' + m.Name + '</a></li>'; });
    });
}
