"""Stand-in for the UMS web API (the contract in the project's design), on 127.0.0.1.
Its state is a JSON file, read on each request and written after each change:
{"account": {"CompanyName", "EmailAddress", "refresh_token"}, "tokens": {token: client_id},
 "stats": [APIStatInfoVM without LastDateAppliesEntered], "values": [ELDANORStatHistory]}
Usage: python3 ums.py PORT STATE.json"""
import json, sys, uuid
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs

STATE = sys.argv[2] if len(sys.argv) > 2 else "state.json"


def load():
    with open(STATE) as f:
        return json.load(f)


def save(state):
    with open(STATE, "w") as f:
        json.dump(state, f, indent=1)


class Handler(BaseHTTPRequestHandler):
    def reply(self, code, body=None):
        data = json.dumps(body).encode() if body is not None else b""
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def client(self, state):
        kind, _, token = self.headers.get("Authorization", "").partition(" ")
        return state["tokens"].get(token) if kind == "Bearer" else None

    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length", 0))).decode()

    def do_GET(self):
        state = load()
        client = self.client(state)
        if client is None:
            return self.reply(401)
        account = state["account"]
        if self.path == "/api/v1/account/company":
            return self.reply(200, {"CompanyName": account["CompanyName"]})
        if self.path == "/api/v1/account/person":
            return self.reply(200, {"EmailAddress": account["EmailAddress"]})
        if self.path.startswith("/api/v1/stats/"):
            api = self.path.rsplit("/", 1)[1]
            stats = []
            for stat in state["stats"]:
                for key, quota in (("ValueAPIData", False), ("QuotaAPIData", True)):
                    usage = stat.get(key)
                    if usage and usage["APIShortCode"] == api:
                        dates = [v["DateApplies"] for v in state["values"]
                                 if v["StatID"] == stat["StatDefinitionID"] and v["IsQuota"] == quota]
                        usage["LastDateAppliesEntered"] = max(dates) if dates else None
                        if stat not in stats:
                            stats.append(stat)
            return self.reply(200, stats)
        self.reply(404)

    def do_POST(self):
        state = load()
        if self.path == "/api/v1/auth":
            form = {k: v[0] for k, v in parse_qs(self.body()).items()}
            if form.get("grant_type") != "refresh_token" or form.get("refresh_token") != state["account"]["refresh_token"]:
                return self.reply(401)
            token = uuid.uuid4().hex
            state["tokens"][token] = form.get("client_id", "")
            save(state)
            return self.reply(200, {"access_token": token, "refresh_token": form["refresh_token"],
                                    "expires_in": 3600, "token_type": "Bearer", "scope": ""})
        client = self.client(state)
        if client is None:
            return self.reply(401)
        body = json.loads(self.body() or "null")
        if self.path == "/api/v1/stats":
            if not body or not body.get("StatName"):
                return self.reply(400, {"Message": "StatName is required"})
            body["StatDefinitionID"] = str(uuid.uuid4())
            stat = {"StatDefinitionID": body["StatDefinitionID"], "StatName": body["StatName"],
                    "TimePeriodID": body.get("TimePeriodID", 1), "DecimalPlaces": 2}
            for usage, data in (("ValueAPIUsage", "ValueAPIData"), ("QuotaAPIUsage", "QuotaAPIData")):
                if body.get(usage):
                    stat[data] = {"APIShortCode": client, "StatID": body["StatDefinitionID"],
                                  "APIMethodShortCode": body[usage].get("APIMethodShortCode"),
                                  "ExtraValue": body[usage].get("ExtraValue")}
            state["stats"].append(stat)
            save(state)
            return self.reply(200, body)
        if self.path == "/api/v1/stathistory":
            for value in body or []:
                value["DateApplies"] = value["DateApplies"][:10] + "T00:00:00"
                state["values"] = [v for v in state["values"] if (v["StatID"], v["IsQuota"], v["DateApplies"])
                                   != (value["StatID"], value["IsQuota"], value["DateApplies"])]
                state["values"].append(value)
            save(state)
            return self.reply(200)
        self.reply(404)

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
