// Stand-in for the geo-IP web service that the app asks for a peer's country (GET /json/ADDRESS?fields=countryCode,
// answered as {"countryCode":"DE"}); the country comes from the geoip-country package's data, "" where it has none.
// Usage: node stubs/geoip/server.js PORT   (listens on 127.0.0.1)
const http = require('http');
const geoip = require('geoip-country');

const port = Number(process.argv[2] || 8765);
http.createServer((req, res) => {
  const match = /^\/json\/([^?]+)/.exec(req.url);
  if (!match) {
    res.writeHead(404).end();
    return;
  }
  const found = geoip.lookup(decodeURIComponent(match[1]));
  res.writeHead(200, { 'Content-Type': 'application/json' });
  res.end(JSON.stringify({ countryCode: found ? found.country : '' }));
}).listen(port, '127.0.0.1', () => console.log(`geoip stand-in on 127.0.0.1:${port}`));
