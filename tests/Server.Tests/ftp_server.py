#!/usr/bin/python3
"""The file servers' FTP server for the tests: Debian's pyftpdlib on one folder, with each login
the code uses (the file list, the downloads, the software versions)."""
import sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

port, root = int(sys.argv[1]), sys.argv[2]
authorizer = DummyAuthorizer()
for user, password in (("svc_user", "<password>"), ("RoboTools", "<SERVICE_PASSWORD>"), ("software_client", "<SOFTWARE_CLIENT_PASSWORD>")):
    authorizer.add_user(user, password, root, perm="elr")
FTPHandler.authorizer = authorizer
FTPServer(("127.0.0.1", port), FTPHandler).serve_forever()
