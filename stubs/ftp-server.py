#!/usr/bin/python3
# The FTP server for runs and tests here: Debian's pyftpdlib (python3-pyftpdlib) on 127.0.0.1,
# user backend, password backend, serving the folder given. Like the FTP servers the client is
# written for, NLST takes a wildcard in its last part ("NLST dir/*"), which pyftpdlib alone refuses.
#   /usr/bin/python3 stubs/ftp-server.py <folder> [port]
import fnmatch, os, sys
from pyftpdlib.authorizers import DummyAuthorizer
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer


class Handler(FTPHandler):
    def ftp_NLST(self, path):
        pattern = os.path.basename(path)
        if not any(c in pattern for c in "*?["):
            return FTPHandler.ftp_NLST(self, path)
        folder = os.path.dirname(path)
        try:
            names = sorted(n for n in self.run_as_current_user(self.fs.listdir, folder) if fnmatch.fnmatch(n, pattern))
        except OSError as err:
            self.respond('550 %s.' % err.strerror)
            return None
        self.push_dtp_data(''.join(n + '\r\n' for n in names).encode('utf8'), cmd="NLST")
        return path


authorizer = DummyAuthorizer()
authorizer.add_user("backend", "backend", sys.argv[1], perm="elradfmwMT")
Handler.authorizer = authorizer
FTPServer(("127.0.0.1", int(sys.argv[2]) if len(sys.argv) > 2 else 21), Handler).serve_forever()
