// Stand-in for the add-in's backend: the phishing-link service (full database, incremental
// updates, hash lookup, false-positive reports), its Socket.IO push proxy, the account check and
// the version check. It works from data.json; the /admin calls let a person or a test change it.
'use strict';
const http = require('http');
const path = require('path');
const { Server } = require('socket.io');
const { xxHash32 } = require('js-xxhash');

const data = require(path.join(__dirname, 'data.json'));
// Seconds with milliseconds as a fraction, so that two changes in one second keep their order.
const now = () => Date.now() / 1000;
const startTime = now();

let nextId = 1;
const links = new Map();   // link (host[:port]/path[?query]) -> { id, hash, host, exactUrls, time }
const changes = [];        // records since startTime, in order
const falsePositives = [];
const failures = new Map(); // path -> the status it answers with instead (0: the connection is dropped)

// The host as the add-in's normalizeHostName gives it: lower case, without "www.".
const hostOf = (link) => link.split(/[/?]/)[0].split(':')[0].toLowerCase().replace(/^www\./, '');

function record(link, action) {
  return { id: link.id, url: link.hash, action: action, time: link.time };
}

function addLink(url, exactUrls) {
  if (links.has(url)) return links.get(url);
  const link = { id: nextId++, hash: xxHash32(url, 0), host: hostOf(url), exactUrls: exactUrls || [], time: now() };
  links.set(url, link);
  changes.push(record(link, '1'));
  return link;
}

function removeLink(url) {
  const link = links.get(url);
  if (!link) return null;
  links.delete(url);
  link.time = now();
  const change = record(link, '0');
  changes.push(change);
  return change;
}

data.links.forEach((l) => addLink(l.url, l.exactUrls));

function lookup(hash) {
  const found = [...links.values()].filter((l) => l.hash === hash);
  if (found.length === 0) return {};
  return {
    hostname: found.map((l) => {
      const entry = { hash32_hostname: xxHash32(l.host, 0) };
      if (l.exactUrls.length > 0) entry.hash32_url = l.exactUrls.map((u) => xxHash32(u, 0));
      return entry;
    }),
  };
}

function checkAccount(req) {
  const auth = req.headers.authorization || '';
  if (!auth.startsWith('Basic ')) return false;
  const [userName, ...rest] = Buffer.from(auth.slice(6), 'base64').toString('utf8').split(':');
  const password = rest.join(':');
  return data.accounts.some((a) => a.userName === userName && a.password === password);
}

function send(res, status, body) {
  status = res.failure || status;
  if (body === undefined) {
    res.writeHead(status);
    return res.end();
  }
  res.writeHead(status, { 'Content-Type': 'application/json' });
  res.end(JSON.stringify(body));
}

function readJson(req) {
  return new Promise((resolve) => {
    let text = '';
    req.on('data', (chunk) => (text += chunk));
    req.on('end', () => {
      try { resolve(JSON.parse(text || '{}')); } catch (e) { resolve(null); }
    });
  });
}

const server = http.createServer(async (req, res) => {
  const url = new URL(req.url, 'http://127.0.0.1');
  const route = req.method + ' ' + url.pathname;
  if (failures.get(url.pathname) === 0) return req.socket.destroy();
  res.failure = failures.get(url.pathname);
  switch (route) {
    case 'GET /api/urldb':
      return send(res, 200, [...links.values()].map((l) => record(l, '1')));
    case 'GET /api/urldb/update': {
      const since = Number(url.searchParams.get('since'));
      if (!(since >= startTime)) return send(res, 204);
      return send(res, 200, changes.filter((c) => c.time > since));
    }
    case 'GET /api/stopphishing':
      return send(res, 200, lookup(Number(url.searchParams.get('hash32_gsb_base'))));
    case 'POST /api/falsepositive': {
      const report = await readJson(req);
      if (!report) return send(res, 400);
      falsePositives.push(report);
      return send(res, 200, {});
    }
    case 'GET /api/account':
      return send(res, checkAccount(req) ? 200 : 401);
    case 'GET /api/version':
      return send(res, 200, data.version);
    case 'POST /admin/links': {
      const body = await readJson(req);
      if (!body || !body.url) return send(res, 400);
      const link = addLink(body.url, body.exactUrls);
      io.emit('updates', [record(link, '1')]);
      return send(res, 200, record(link, '1'));
    }
    case 'POST /admin/links/remove': {
      const body = await readJson(req);
      const change = body && removeLink(body.url);
      if (!change) return send(res, 404);
      io.emit('updates', [change]);
      return send(res, 200, change);
    }
    case 'POST /admin/reports': {
      const report = await readJson(req);
      if (!report || !report.id) return send(res, 400);
      io.emit('reportstatus', report);
      return send(res, 200, report);
    }
    case 'POST /admin/close':
      io.emit('close');
      return send(res, 200, {});
    case 'POST /admin/fail': {
      const body = await readJson(req);
      if (!body || !body.path) return send(res, 400);
      if (body.status === undefined) failures.delete(body.path); else failures.set(body.path, body.status);
      return send(res, 200, body);
    }
    case 'GET /admin/falsepositives':
      return send(res, 200, falsePositives);
    default:
      return send(res, 404);
  }
});

const io = new Server(server, { path: '/sync/v4' });
io.on('connection', (socket) => console.log('push client connected', socket.id));

const port = data.port;
server.listen(port, '127.0.0.1', () => console.log('backend stand-in listening on http://127.0.0.1:' + port));
