#!/usr/bin/env python3
"""Stand-in for postpromaker's PHP sign-in and billing backend, for local runs and the tests.

It is not the real server. It answers the three pages the program posts JSON to, on 127.0.0.1
at the port given on the command line, with python3's standard library only:
  login.php              {"email","password"} checked against accounts.json beside this file
  check-subscription.php {"userId"}, always unpaid: no payment is ever taken here
  create-order.php       {"planType","userId"} gives an approvalUrl back to this server

Usage: python3 stubs/backend.py PORT
Point the program at it with POSTPROMAKER_BACKEND_URL=http://127.0.0.1:PORT/
"""
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlencode

ACCOUNTS_FILE = os.path.join(os.path.dirname(os.path.abspath(__file__)), "accounts.json")
PLANS = ("basic", "standard", "premium")


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body):
        data = json.dumps(body).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        try:
            body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        except ValueError:
            body = None
        if not isinstance(body, dict):
            return self.answer(400, {"success": False, "error": "JSON object expected"})

        if self.path == "/login.php":
            with open(ACCOUNTS_FILE, encoding="utf-8") as f:
                accounts = json.load(f)
            for account in accounts:
                if account["email"].lower() == str(body.get("email", "")).lower() and account["password"] == body.get("password"):
                    user = {key: account[key] for key in ("id", "name", "avatar")}
                    return self.answer(200, {"success": True, "userData": user})
            return self.answer(200, {"success": False})

        if self.path == "/check-subscription.php":
            return self.answer(200, {"success": True, "isPaid": False})

        if self.path == "/create-order.php":
            if body.get("planType") not in PLANS or not body.get("userId"):
                return self.answer(400, {"error": "unknown plan or missing user"})
            query = urlencode({"plan": body["planType"], "userId": body["userId"]})
            host, port = self.server.server_address[:2]
            return self.answer(200, {"approvalUrl": f"http://{host}:{port}/approve?{query}"})

        self.answer(404, {"success": False})

    def do_GET(self):
        # The page that approvalUrl opens in the browser. Nothing is charged and the
        # subscription stays unpaid.
        data = "Servidor de prueba: no se realiza ningún pago.".encode("utf-8")
        self.send_response(200 if self.path.startswith("/approve?") else 404)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
