/* Shared by the admin list pages: a layui table (id "list") over a JSON list, and calls on its checked rows. */
var Admin = {
    // Loads url (a JSON array) into the table #list; cols are layui columns.
    table: function (url, cols, method) {
        layui.use('table', function () {
            layui.table.render({
                elem: '#list', id: 'list', url: url, method: method || 'get', page: false, limit: 10000,
                cols: [[{ type: 'checkbox' }].concat(cols)],
                parseData: function (res) { return { code: 0, count: res.length, data: res }; }
            });
        });
    },
    // The key values of the checked rows, joined with commas.
    checked: function (key) {
        return layui.table.checkStatus('list').data.map(function (r) { return r[key]; }).join(',');
    },
    // Calls url with data, shows the answer and reloads the table.
    call: function (type, url, data) {
        layui.$.ajax({ type: type, url: url, data: data, dataType: 'text' }).always(function (res) {
            layui.layer.msg(typeof res === 'string' ? res : '完成');
            layui.table.reload('list');
        });
    }
};
layui.use(['table', 'layer', 'form']);
