// Shared by export.html and comparator.html: reads a DORVOLOR roast log (the current form that SaveWindow writes)
// and draws roast curves as SVG.
//   Line 1: Date=...$Batch=...$Beans=...$...$Note=...$   ({r} and {n} stand for CR and LF in the note)
//   Line 2: TIME;NILAI BT;NILAI ET;NILAI SLIDER <burner>;NILAI SLIDER <damper>;[NILAI SLIDER DRUM;]EVENT CHARGE;...;EVENT COOL END
//   Then a row a second: mm:ss;BT;ET;burner;damper;[drum;] and the event columns, 1 from the row where it happened.
//   Numbers may have a decimal comma (a log written on a comma-decimal Windows): '.' and ',' are both read.
var ROAST_EVENTS = ['CHARGE', 'TP', 'DRY END', '1ST CRACK', '2ND CRACK', 'DROP', 'COOL END'];
var HEADER_KEYS = ['Date', 'Batch', 'Beans', 'Crop', 'Weight', 'Volume', 'Density', 'Moisture', 'Color', 'Organization',
                   'Operator', 'Machine', 'Model', 'Heating', 'Pressure', 'Speed', 'Note'];

function num(s) { return parseFloat(String(s).replace(',', '.')); }

function parseRoastLog(text, name) {
  var lines = String(text || '').split(/\r?\n/).filter(function (l) { return l.trim() !== ''; });
  if (lines.length < 2 || lines[0].indexOf('=') < 0) throw new Error('not a roast log in the current form');
  var header = {};
  lines.shift().split('$').forEach(function (p) {
    var i = p.indexOf('=');
    if (i > 0) header[p.slice(0, i)] = p.slice(i + 1).replace(/\{r\}/g, '').replace(/\{n\}/g, '\n');
  });
  var cols = lines.shift().split(';').map(function (c) { return c.trim().toUpperCase(); });
  if (cols[0] !== 'TIME') throw new Error('no column row (TIME;NILAI BT;...)');
  var iBT = cols.indexOf('NILAI BT'), iET = cols.indexOf('NILAI ET');
  var points = [], events = {};
  lines.forEach(function (line) {
    var v = line.split(';');
    var mmss = (v[0] || '').split(':');
    if (mmss.length !== 2) return;
    var p = { time: v[0], t: parseInt(mmss[0], 10) + parseInt(mmss[1], 10) / 60,
              bt: num(v[iBT]), et: num(v[iET]), burner: num(v[3]), damper: num(v[4]) };
    if (isNaN(p.t) || isNaN(p.bt)) return;
    points.push(p);
    ROAST_EVENTS.forEach(function (ev) {
      var c = cols.indexOf('EVENT ' + ev);
      if (c >= 0 && !events[ev] && (v[c] || '').trim() === '1') events[ev] = p;
    });
  });
  return { name: name || header.Beans || 'roast log', header: header, points: points, events: events,
           burnerLabel: (cols[3] || '').replace('NILAI SLIDER ', '') };
}

function mmss(minutes) {
  var s = Math.round(minutes * 60);
  return String(Math.floor(s / 60)).padStart(2, '0') + ':' + String(s % 60).padStart(2, '0');
}

// Development time: from 1st crack to drop; ratio against the time from charge to drop.
function development(log) {
  var c1 = log.events['1ST CRACK'], drop = log.events.DROP, charge = log.events.CHARGE;
  if (!c1 || !drop) return '';
  var dev = drop.t - c1.t, total = drop.t - (charge ? charge.t : 0);
  return mmss(dev) + (total > 0 ? ' (' + (100 * dev / total).toFixed(1) + '%)' : '');
}

// series: [{points:[{t, y}], color, dash, right}] where right = scaled on the 0..100 % axis at the right.
// marks: [{t, y, color, label}]
function drawCurves(svg, series, marks) {
  var NS = 'http://www.w3.org/2000/svg', W = 900, H = 420, L = 50, R = 45, T = 15, B = 35;
  svg.setAttribute('viewBox', '0 0 ' + W + ' ' + H);
  svg.innerHTML = '';
  var all = [];
  series.forEach(function (s) { if (!s.right) all = all.concat(s.points); });
  var tMax = Math.max.apply(null, [1].concat(series.map(function (s) { return s.points.length ? s.points[s.points.length - 1].t : 0; })));
  var yMax = Math.ceil(Math.max.apply(null, [100].concat(all.map(function (p) { return p.y; }))) / 50) * 50;
  var x = function (t) { return L + t / tMax * (W - L - R); };
  var y = function (v, right) { return H - B - (right ? v / 100 : v / yMax) * (H - T - B); };
  function add(tag, attrs, text) {
    var e = document.createElementNS(NS, tag);
    Object.keys(attrs).forEach(function (k) { e.setAttribute(k, attrs[k]); });
    if (text !== undefined) e.textContent = text;
    svg.appendChild(e);
    return e;
  }
  for (var m = 0; m <= tMax; m += tMax > 20 ? 2 : 1) {
    add('line', { x1: x(m), y1: T, x2: x(m), y2: H - B, stroke: '#ddd' });
    add('text', { x: x(m), y: H - B + 15, 'text-anchor': 'middle', 'font-size': 11 }, m);
  }
  for (var v = 0; v <= yMax; v += 50) {
    add('line', { x1: L, y1: y(v), x2: W - R, y2: y(v), stroke: '#ddd' });
    add('text', { x: L - 5, y: y(v) + 4, 'text-anchor': 'end', 'font-size': 11 }, v);
  }
  add('text', { x: (W - R + L) / 2, y: H - 3, 'text-anchor': 'middle', 'font-size': 11 }, 'min');
  add('text', { x: 12, y: T + 10, 'font-size': 11 }, '°C');
  if (series.some(function (s) { return s.right; }))
    for (var pct = 0; pct <= 100; pct += 25) add('text', { x: W - R + 5, y: y(pct, true) + 4, 'font-size': 11 }, pct + '%');
  series.forEach(function (s) {
    var d = s.points.filter(function (p) { return !isNaN(p.y); })
      .map(function (p, i) { return (i ? 'L' : 'M') + x(p.t).toFixed(1) + ' ' + y(p.y, s.right).toFixed(1); }).join(' ');
    if (d) add('path', { d: d, fill: 'none', stroke: s.color, 'stroke-width': 2, 'stroke-dasharray': s.dash || '' });
  });
  (marks || []).forEach(function (mk) {
    add('circle', { cx: x(mk.t), cy: y(mk.y), r: 4, fill: mk.color });
    add('text', { x: x(mk.t) + 6, y: y(mk.y) - 6, 'font-size': 10, fill: mk.color }, mk.label);
  });
}

// Page → window messages; in a plain browser there is no chrome.webview.
function postToWindow(msg) {
  if (window.chrome && window.chrome.webview) window.chrome.webview.postMessage(msg);
}

// Reads the files chosen in an <input type=file> and hands each (text, name) to onLog.
function readChosenFiles(input, onLog) {
  Array.prototype.forEach.call(input.files, function (f) {
    var reader = new FileReader();
    reader.onload = function () { onLog(reader.result, f.name); };
    reader.readAsText(f);
  });
  input.value = '';
}

// The window's fallback: the CSV it stored in localStorage before reloading the page.
function takeStoredCsv(onLog) {
  var name = localStorage.getItem('openCsvFromInventory');
  if (!name) return;
  var text = localStorage.getItem('csv_' + name);
  localStorage.removeItem('openCsvFromInventory');
  localStorage.removeItem('csv_' + name);
  if (text) onLog(text, name);
}
