#!/usr/bin/env python3
"""Stand-in for the Priority ERP web service that the Server library's PriorityAPI calls.

A loopback HTTP server. Each call is a GET of /<any prefix>/<procedure>?serial=...&...; the
answer is one "key=value" per line, the first line the status ("Status=200"). The robots are
the lines of a data file, one robot a line, its fields "key=value" joined by "|"; updates are
written back to the file.

    python3 priority.py --port 5300 --data robots.txt
"""
import argparse
import http.server
import threading
import urllib.parse

# Fields answered by Check_stolen_robot, in order (the caller reads the stolen flag as entry 5).
STOLEN_FIELDS = ["SerialNumber", "Customer", "Dealer", "Country", "Stolen"]
# Update procedures: procedure -> ({argument: field it writes}, field answered as the result
# (None: "Updated"), result for a serial it does not know).
UPDATES = {
    "Mainboard_replacement": ({"mainboard_serial": "MainboardSerial", "mainboard_version": "MainboardVersion"},
                              "SoftwareVersionId", "Replacement procedure was: Unsuccessful"),
    "Update_mainboard_version": ({"mainboard_serial": "MainboardSerial", "mainboard_version": "MainboardVersion"},
                                 None, "Update procedure was: Unsuccessful"),
}

lock = threading.Lock()


def load(path):
    with open(path, encoding="utf-8") as f:
        return [dict(field.split("=", 1) for field in line.strip().split("|")) for line in f if line.strip()]


def save(path, robots):
    with open(path, "w", encoding="utf-8") as f:
        f.writelines("|".join(k + "=" + v for k, v in robot.items()) + "\n" for robot in robots)


def answer(path, procedure, args):
    """The answer lines for one call."""
    serial = args.get("serial", "")
    if not serial.isalnum():
        return ["Status=200", "ErrorMsg=Parameter input is not valid"]
    with lock:
        robots = load(path)
        robot = next((r for r in robots if r.get("SerialNumber") == serial), None)
        if robot is None:
            if procedure in UPDATES:
                return ["Status=200", "Result=" + UPDATES[procedure][2]]
            return ["Status=200", "ErrorMsg=No Data Found"]
        if procedure == "Get_robot_data":
            return ["Status=200"] + [k + "=" + v for k, v in robot.items()]
        if procedure == "Check_stolen_robot":
            return ["Status=200"] + [k + "=" + robot.get(k, "") for k in STOLEN_FIELDS]
        if procedure in UPDATES:
            writes, result, _ = UPDATES[procedure]
            for argument, field in writes.items():
                robot[field] = args.get(argument, "")
            save(path, robots)
            return ["Status=200", "Result=" + (robot[result] if result else "Updated")]
    return ["Status=250", "ErrorMsg=Unknown procedure " + procedure]


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, required=True)
    parser.add_argument("--data", required=True)
    options = parser.parse_args()

    class Handler(http.server.BaseHTTPRequestHandler):
        def do_GET(self):
            url = urllib.parse.urlsplit(self.path)
            args = {k: v[0] for k, v in urllib.parse.parse_qs(url.query).items()}
            body = "\r\n".join(answer(options.data, url.path.rstrip("/").rsplit("/", 1)[-1], args)).encode("utf-8")
            self.send_response(200)
            self.send_header("Content-Type", "text/plain; charset=utf-8")
            self.send_header("Content-Length", str(len(body)))
            self.end_headers()
            self.wfile.write(body)

        def log_message(self, *args):
            pass

    http.server.ThreadingHTTPServer(("127.0.0.1", options.port), Handler).serve_forever()


if __name__ == "__main__":
    main()
