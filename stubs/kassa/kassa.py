#!/usr/bin/env python3
"""Stand-in for the cash-register program kassa (one instance per workstation) that
KassePelrivexGalvonia exchanges files with, in the format GalvoniaFilePCOM defines:
  <dir>/WS<ws>/prstart.bew   kept open while the till runs
  <dir>/WS<ws>/ARTIKEL.txt   its article list, written at the start (from artikel.txt beside this file)
  <dir>/WS<ws>/OMPC<n>.txt   answers of the bridge, taken in order and deleted
  <dir>/WS<ws>/PCOM.txt      its requests, one at a time: "method|state|Daten|Daten2|MSGBoxDaten|mode"
                             then the lines of OMList
It keeps staff, open tables and their positions of its own and changes them by the answers.
Usage: kassa.py <dir> <ws>   (dir: the parent folder of the INI's PathOM)
"""
import glob
import os
import sys
import time

ENC = 'cp1252'
STAFF = {'1': 'Anna', '2': 'Bernd', '42': 'Chef'}


class Kassa:
    def __init__(self, folder, ws):
        self.dir = os.path.join(folder, 'WS' + ws)
        os.makedirs(self.dir, exist_ok=True)
        self.lock = open(os.path.join(self.dir, 'prstart.bew'), 'a')
        here = os.path.dirname(os.path.abspath(__file__))
        with open(os.path.join(here, 'artikel.txt'), encoding='utf-8') as f:
            self.articles = [l.rstrip('\n') for l in f if l.strip() and not l.startswith('#')]
        self.write(os.path.join(self.dir, 'ARTIKEL.txt'), self.articles)
        self.queue = []
        self.screen = 'login'
        self.staff = None
        self.table = None
        self.tables = {}      # table number (hundredths) -> list of [arnr, text, qty, price]

    def write(self, name, lines):
        with open(name + '.tmp', 'w', encoding=ENC, newline='\r\n') as f:
            f.write('\n'.join(lines) + '\n')
        os.replace(name + '.tmp', name)

    def request(self, method, state='', daten='', daten2='', msg='', mode='', lines=()):
        self.queue.append(['|'.join([method, state, daten, daten2, msg, str(mode)])] + list(lines))

    def price(self, arnr):
        return 100 * (int(arnr) % 7 + 2)

    def positions(self):
        """The open table as the order window reads it:
        tipos|vorz|menge|arnr|text|preis|bondruck|suVorz|suBetrag|tiposHaupt|betrag|sort"""
        rows, total = [], 0
        for i, (arnr, text, qty, price) in enumerate(self.tables.get(self.table, []), 1):
            total += qty * price
            rows.append('%04d|+|%04d|%s|%s|%07d||+|%010d|%04d|%010d|0'
                        % (i, qty, arnr, text, price, total, i, qty * price))
        return rows

    def answer(self, lines):
        first = lines[0] if lines else ''
        print('answer (%s): %s' % (self.screen, ' / '.join(lines)), file=sys.stderr, flush=True)
        if self.screen == 'login':
            if first.strip() in STAFF:
                self.staff = STAFF[first.strip()]
                self.write(os.path.join(self.dir, 'ARTIKEL.txt'), self.articles)
                self.screen = 'table'
            else:
                self.request('KasseSetMBOX', '', '', 'Bediener unbekannt', 'Anmeldung', 3)
                self.request('CreateMask', 'Anmeldung')
        elif self.screen == 'table':
            if first.isdigit() and len(first) == 16:
                self.table = int(first)
                self.tables.setdefault(self.table, [])
                self.screen = 'order'
                self.request('CreateMask', 'Bonierfenster', lines=self.positions())
            else:
                self.screen = 'login'
                self.request('CreateMask', 'Anmeldung')
        elif self.screen == 'order':
            key, _, data = first.partition('|')
            if key == 'BONIERUNG':
                f = data.split('|')
                arnr = f[3].strip()
                text = next((a.split('|')[4] for a in self.articles if a.split('|')[3].strip() == arnr), arnr)
                qty = int(f[2]) if f[2].strip().isdigit() else 1
                self.tables[self.table].append([arnr, text, qty * (1 if f[1] != '-' else -1), self.price(arnr)])
                self.request('CreateMask', 'Bonierfenster', lines=self.positions())
            elif key in ('T-TI', 'C', 'ENDE'):
                self.screen = 'table'
                self.request('CreateMask', 'Tischplan')

    def run(self):
        print('ready', flush=True)
        while True:
            for name in sorted(glob.glob(os.path.join(self.dir, 'OMPC*.txt'))):
                with open(name, encoding=ENC) as f:
                    lines = [l.rstrip('\r\n') for l in f]
                self.answer(lines)
                os.remove(name)
            pcom = os.path.join(self.dir, 'PCOM.txt')
            if self.queue and not os.path.exists(pcom):
                self.write(pcom, self.queue.pop(0))
            time.sleep(0.05)


if __name__ == '__main__':
    Kassa(sys.argv[1], sys.argv[2]).run()
