#!/usr/bin/env python3
"""Stand-in for the two web services the AdminTool calls (the real ones are not to be had here).

- Sign-in: the SOAP 1.1 AuthenticateUser call of AuthenticationWebService.FlashAdminToolAuthentication
  gets the producer id of a user and password pair listed in users.txt beside this file, "" otherwise.
- Ban: each user name POSTed to any other path (the AdminTool's BanWebServiceURL) is appended to
  banned.log beside this file.

Usage: python3 stubs/webservices.py [PORT]   (port 80 by default, the one in the proxy's Url)
"""
import os
import sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

HERE = os.path.dirname(os.path.abspath(__file__))
NS = 'http://tempuri.org/'


def producer_of(user, password):
    with open(os.path.join(HERE, 'users.txt')) as users:
        for line in users:
            fields = line.split()
            if len(fields) == 3 and fields[0] == user and fields[1] == password:
                return fields[2]
    return ''


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        if 'AuthenticateUser' in self.headers.get('SOAPAction', ''):
            call = ET.fromstring(body).find('.//{%s}AuthenticateUser' % NS)
            answer = producer_of(call.findtext('{%s}username' % NS) or '',
                                 call.findtext('{%s}password' % NS) or '')
            self.reply('<?xml version="1.0" encoding="utf-8"?><soap:Envelope '
                       'xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body>'
                       '<AuthenticateUserResponse xmlns="%s"><AuthenticateUserResult>%s'
                       '</AuthenticateUserResult></AuthenticateUserResponse></soap:Body></soap:Envelope>'
                       % (NS, escape(answer)), 'text/xml; charset=utf-8')
        else:
            with open(os.path.join(HERE, 'banned.log'), 'a') as banned:
                banned.write(body.decode('utf-8') + '\n')
            self.reply('OK', 'text/plain')

    def reply(self, text, kind):
        data = text.encode('utf-8')
        self.send_response(200)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == '__main__':
    ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1]) if len(sys.argv) > 1 else 80), Handler).serve_forever()
