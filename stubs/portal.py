#!/usr/bin/env python3
"""Stand-in for the program's web portal (My Sybetor Space), which can't be had here.

It serves HTTP on 127.0.0.1; the program reaches it through http_proxy, so the portal address in
the code stays as it is. What it serves comes from the folder named on its command line, one
sub-folder a user, filled by the users' uploads:
  lehuawang?lhMethod=FrontPage                      the front page
  lehuawang?lhMethod=Login&lhUserName=NAME          logs NAME in (cookies lhUserName, lhWebUserAgent)
  lehuawang?lhMethod=UserHomeDir                    the logged-in user's works
  POST lehuawang?lhMethod=UserFileUpload&lhUserFilename=PATH&lhUserFilesize=N
                                                    stores the body as PATH in the user's folder
  files/USER/PATH                                   a stored file
  lehuawang?lhMethod=Title&lhTitle=TEXT             a page titled TEXT, as the portal's scripts
                                                    hand the program a command or a file to fetch
Usage: python3 stubs/portal.py PORT FOLDER
"""
import html
import os
import sys
import urllib.parse
from http.cookies import SimpleCookie
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

FILES = "/files/"


def page(title, body=""):
    return ("<html><head><meta charset=\"utf-8\"><title>%s</title></head><body>%s</body></html>"
            % (html.escape(title), body)).encode("utf-8")


def link(href, text):
    return "<p><a href=\"%s\">%s</a></p>" % (html.escape(href), html.escape(text))


class Portal(BaseHTTPRequestHandler):
    folder = "."

    def request_target(self):
        # Through a proxy the request line holds the whole address.
        url = urllib.parse.urlsplit(self.path)
        return urllib.parse.unquote(url.path), urllib.parse.parse_qs(url.query)

    def user(self):
        cookie = SimpleCookie(self.headers.get("Cookie", ""))
        if "lhUserName" not in cookie:
            return None
        name = urllib.parse.unquote(cookie["lhUserName"].value)
        return name if name and "/" not in name and not name.startswith(".") else None

    def user_file(self, user, relative):
        base = os.path.realpath(os.path.join(self.folder, user))
        path = os.path.realpath(os.path.join(base, relative))
        return path if path.startswith(base + os.sep) else None

    def answer(self, code, body, content_type="text/html; charset=utf-8", cookies=()):
        self.send_response(code)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        for cookie in cookies:
            self.send_header("Set-Cookie", cookie)
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        path, query = self.request_target()
        method = query.get("lhMethod", [""])[0]
        if path.startswith(FILES):
            user, _, relative = path[len(FILES):].partition("/")
            file_path = self.user_file(user, relative) if user else None
            if file_path is None or not os.path.isfile(file_path):
                return self.answer(404, page("404"))
            with open(file_path, "rb") as f:
                return self.answer(200, f.read(), "application/octet-stream")
        if path != "/lehuawang":
            return self.answer(404, page("404"))
        if method == "FrontPage":
            return self.answer(200, page("乐画空间", link("lehuawang?lhMethod=UserHomeDir", "我的作品")))
        if method == "Login" and query.get("lhUserName"):
            name = query["lhUserName"][0]
            agent = self.headers.get("User-Agent", "-")
            cookies = ["lhUserName=%s; Path=/" % urllib.parse.quote(name),
                       "lhWebUserAgent=%s; Path=/" % urllib.parse.quote(agent)]
            return self.answer(200, page("欢迎 " + name), cookies=cookies)
        if method == "UserHomeDir":
            user = self.user()
            if user is None:
                return self.answer(403, page("请先登录"))
            base = os.path.join(self.folder, user)
            links = []
            for root, _, names in os.walk(base):
                for name in sorted(names):
                    relative = os.path.relpath(os.path.join(root, name), base).replace(os.sep, "/")
                    if not name.endswith(".txt"):
                        title = "SybetorFile.ZP:" + FILES + user + "/" + relative
                        links.append(link("lehuawang?" + urllib.parse.urlencode(
                            {"lhMethod": "Title", "lhTitle": title}), relative))
            return self.answer(200, page(user + " 的作品", "".join(links)))
        if method == "Title" and query.get("lhTitle"):
            return self.answer(200, page(query["lhTitle"][0]))
        return self.answer(404, page("404"))

    def do_POST(self):
        path, query = self.request_target()
        body = self.rfile.read(int(self.headers.get("Content-Length", "0")))
        if path != "/lehuawang" or query.get("lhMethod", [""])[0] != "UserFileUpload":
            return self.answer(404, page("404"))
        user = self.user()
        if user is None:
            return self.answer(403, page("请先登录"))
        file_path = self.user_file(user, query.get("lhUserFilename", [""])[0])
        if file_path is None:
            return self.answer(400, page("文件名不对"))
        os.makedirs(os.path.dirname(file_path), exist_ok=True)
        with open(file_path, "wb") as f:
            f.write(body)
        return self.answer(200, page("上传成功"))


def main():
    port, Portal.folder = int(sys.argv[1]), sys.argv[2]
    ThreadingHTTPServer(("127.0.0.1", port), Portal).serve_forever()


if __name__ == "__main__":
    main()
