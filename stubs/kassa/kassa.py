#!/usr/bin/env python3
"""Stand-in for the cash-register program kassa (one instance per workstation) that
KassePelrivexGalvonia exchanges files with, in the format GalvoniaFilePCOM defines:
  <dir>/WS<ws>/prstart.bew   kept open while the till runs
  <dir>/WS<ws>/ARTIKEL.txt   its article list, written at the start (from artikel.txt beside this file)
  <dir>/WS<ws>/MENUKARTE.txt its menu card, "touch code|article number", written at the start
  <dir>/WS<ws>/OMPC<n>.txt   answers of the bridge, taken in order and deleted
  <dir>/WS<ws>/PCOM.txt      its requests, one at a time: "method|state|Daten|Daten2|MSGBoxDaten|mode"
                             then the lines of OMList
  <dir>/WS<ws>/journal.txt   every answer it took, with the screen it was on
  <dir>/WS<ws>/GAESTE.txt    the hotel's guest list "id|name|f2", read at each bill paid by a guest
                             (without it: GUESTS below)
  <dir>/WS<ws>/KASSE.txt     what the till's operator does, one line each, taken and deleted:
                             LoadWarengruppen (sends its article list again), SendingTestData,
                             AbortGalvonia
  <dir>/OM/OM<ws>.rec        the bill of a paid table, for the terminal's belt printer
  <dir>/OM/KUECHE-<ws>.rec   the order slip for the kitchen's RF printer station
It keeps staff, open tables (with the staff who opened them), their positions (marked printed once
sent to the kitchen) and the bills it closed of its own, and changes them by the answers. The order
window gets its positions a page of 8 rows at a time (PGUP/PGDN page). A bare number that no screen
takes is the login mask's entry: the terminal was switched off and on.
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
        self.ws = ws
        os.makedirs(self.dir, exist_ok=True)
        self.lock = open(os.path.join(self.dir, 'prstart.bew'), 'a')
        here = os.path.dirname(os.path.abspath(__file__))
        with open(os.path.join(here, 'artikel.txt'), encoding='utf-8') as f:
            self.articles = [l.rstrip('\n') for l in f if l.strip() and not l.startswith('#')]
        self.write(os.path.join(self.dir, 'ARTIKEL.txt'), self.articles)
        self.write(os.path.join(self.dir, 'MENUKARTE.txt'), self.MENUCARD)
        self.queue = []
        self.screen = 'login'
        self.staff = None
        self.table = None
        self.tables = {}      # table number (hundredths) -> list of [arnr, text, qty, price, printed 'J' or '']
        self.owner = {}       # table number -> staff who opened it
        self.bills = []       # the bills closed: invoice|table number in hundredths|text|amount (the invoice-correction list)
        self.top = 0          # first row of the order window's page
        self.part = None      # the split receipt's part: [(position, quantity)], billed instead of the table
        self.takeover = False

    def write(self, name, lines):
        with open(name + '.tmp', 'w', encoding=ENC, newline='\r\n') as f:
            f.write('\n'.join(lines) + '\n')
        os.replace(name + '.tmp', name)

    def request(self, method, state='', daten='', daten2='', msg='', mode='', lines=()):
        self.queue.append(['|'.join([method, state, daten, daten2, msg, str(mode)])] + list(lines))

    def price(self, arnr):
        return 100 * (int(arnr) % 7 + 2)

    def split_positions(self):
        """The open table as the split window reads it (SplittPosition): the order window's fields
        up to tiposHaupt, then the article type (0 normal, 1 main article, 2 side dish)."""
        rows = []
        for row, (arnr, *_rest) in zip(self.positions(), self.tables.get(self.table, [])):
            article = self.article(arnr)
            kind = '2' if article[5] == 'BEIL' else '1' if article[7].strip() else '0'
            rows.append('|'.join(row.split('|')[:10] + [kind]))
        return rows

    def positions(self):
        """The open table as the order window reads it:
        tipos|vorz|menge|arnr|text|preis|bondruck|suVorz|suBetrag|tiposHaupt|betrag|sort"""
        rows, total = [], 0
        for i, (arnr, text, qty, price, printed) in enumerate(self.tables.get(self.table, []), 1):
            total += qty * price
            rows.append('%04d|%s|%04d|%s|%s|%07d|%s|%s|%010d|%04d|%010d|0'
                        % (i, '-+'[qty >= 0], abs(qty), arnr, text, price, printed, '-+'[total >= 0], abs(total), i, abs(qty * price)))
        return rows

    def show(self, top=None):
        """The order window with a page of 8 rows from row top (None: the last page, with the newest row)."""
        rows = self.positions()
        self.top = max(0, len(rows) - 8) if top is None else max(0, min(top, len(rows) - 8))
        self.request('CreateMask', 'Bonierfenster', lines=rows[self.top:self.top + 8])

    def article(self, arnr):
        return next((a.split('|') for a in self.articles if a.split('|')[3].strip() == arnr), [''] * 9)

    def answer(self, lines):
        first = lines[0] if lines else ''
        print('answer (%s): %s' % (self.screen, ' / '.join(lines)), file=sys.stderr, flush=True)
        with open(os.path.join(self.dir, 'journal.txt'), 'a', encoding=ENC) as f:
            f.write('%s: %s\n' % (self.screen, ' / '.join(lines)))
        if self.answer_bill(first, lines) or self.answer_screens(first, lines) or self.answer_order(first):
            return
        if first.strip().isdigit():
            # the login mask's entry on a screen that takes no number: the terminal was switched off and on
            self.queue.clear()
            self.screen = 'login'
            self.answer_order(first)

    def answer_order(self, first):
        """Login, table entry and booking. True when the answer was taken here."""
        key, _, data = first.partition('|')
        if self.screen == 'login':
            if first.strip() == '42':
                self.screen = 'chef'
                self.request('CreateMask', 'DboxChef', STAFF['42'])
            elif first.strip() in STAFF:
                self.staff = STAFF[first.strip()]
                self.write(os.path.join(self.dir, 'ARTIKEL.txt'), self.articles)
                self.screen = 'table'
            else:
                self.request('KasseSetMBOX', '', '', 'Bediener unbekannt', 'Anmeldung', 3)
                self.request('CreateMask', 'Anmeldung')
        elif self.screen == 'table' and first.isdigit() and len(first) == 16:
            self.table = int(first)
            if self.tables.get(self.table) and self.owner.get(self.table) != self.staff:
                # a colleague's table: its positions are offered for takeover (the split in MB mode)
                self.screen, self.takeover = 'split', True
                self.request('CreateMask', 'DboxSplitten', 'MB', lines=self.split_positions())
            else:
                self.tables.setdefault(self.table, [])
                self.owner[self.table] = self.staff
                self.screen = 'order'
                self.show()
        elif self.screen == 'table' and first == 'C':
            self.screen = 'login'
            self.request('CreateMask', 'Anmeldung')
        elif self.screen == 'order' and key == 'BONIERUNG':
            f = data.split('|')
            arnr = str(int(f[3]))
            article = self.article(arnr)
            qty = int(f[2]) if f[2].strip().isdigit() else 1
            self.tables[self.table].append([arnr, article[4] or arnr, qty * (1 if f[1] != '-' else -1), self.price(arnr), ''])
            self.ask_article(arnr, article)
        elif self.screen == 'order' and key in ('T-TI', 'C', 'ENDE'):
            self.screen = 'table'
            self.request('CreateMask', 'Tischplan')
        else:
            return False
        return True

    # Payment types of the bill: code|type|form|text[|1 = VAT choice]; the type says what follows a
    # payment: GA the guest list, IK the internal accounts, ZI the room list, FW a foreign-currency amount.
    # GS a voucher code, CP a chip card (the record carries the card's number).
    PAYMENTS = ['BAR|BA|1|Bar|1', 'EC|EC|1|EC-Karte', 'FW|FW|1|Dollar', 'GAST|GA|2|Gast',
                'ZIM|ZI|2|Zimmer', 'ZM2|IK|1|Intern', 'ZM3|KK|1|Kreditkarte', 'GS|GS|1|Gutschein', 'CHIP|CP|1|Chip']
    GUESTS = ['4711|Adler Anna|01', '4712|Berg Bruno|02', '4713|Meier Max|03']
    ACCOUNTS = ['K1|Kueche', 'K2|Service']
    ROOMS = ['101|Adler|1|A|A1', '102|Berg|2|B|B2']

    def billed(self):
        """The rows of the bill: the split receipt's part, else the open table."""
        if self.part:
            return [[p[0], p[1], q, p[3]] for p, q in self.part]
        return self.tables.get(self.table, [])

    def answer_bill(self, first, lines):
        """Bill, payment and the screens the order window leaves to; a cancel goes back
        to the screen before, the bill stays open. True when the answer was taken here."""
        total = sum(p[2] * p[3] for p in self.billed())
        if self.screen == 'order' and first in ('BAR', 'SA-RG'):
            self.screen = 'guests'
            self.request('HandleDaten', 'RechnungsDruck', 'ANZAHLGAESTE')
        elif self.screen in ('guests', 'bill') and first == 'C':
            self.part = None
            self.screen = 'order'
            self.show(self.top)
        elif self.screen == 'guests' and first.startswith('OK') or (self.screen in ('guest', 'account', 'room', 'fw', 'voucher', 'sign', 'bill') and first in ('C', 'CANCELGA', 'CCHIP')):
            self.screen = 'bill'
            self.request('CreateMask', 'RechnungsDruck', lines=self.PAYMENTS)
        elif self.screen == 'bill' and first.count('|') in (3, 4):
            self.payment = first
            kind = first.split('|')[1]
            self.screen = {'GA': 'guest', 'IK': 'account', 'ZI': 'room', 'FW': 'fw', 'GS': 'voucher'}.get(kind, 'paid')
            if kind == 'GA':
                guests = os.path.join(self.dir, 'GAESTE.txt')
                self.request('LoadGAToOM', lines=open(guests, encoding=ENC).read().splitlines() if os.path.exists(guests) else self.GUESTS)
                self.request('CreateMask', 'DboxGaList')
            elif kind == 'IK':
                self.request('CreateMask', 'InterneKonten', lines=self.ACCOUNTS)
            elif kind == 'ZI':
                self.request('CreateMask', 'ZimmerList', lines=self.ROOMS)
            elif kind == 'FW':
                self.request('CreateMask', 'RechnungsDruck', 'FW', '%s|%d' % ('-' if total < 0 else '+', abs(total)))
            elif kind == 'GS':
                self.request('HandleDaten', 'RechnungsDruck', 'SHOW-GUTSCHEIN')
            else:
                self.close_bill(first)
        elif self.screen == 'room' and first in [r.split('|')[0] for r in self.ROOMS]:
            name = next(r.split('|')[1] for r in self.ROOMS if r.startswith(first + '|'))
            self.screen = 'sign'
            self.request('HandleDaten', 'RechnungsDruck', 'SIGN', '%s|%d|%s|%s|EUR|%d|0' % (self.ws, self.table // 100, name, first, total))
        elif self.screen == 'voucher':
            # the voucher's info, confirmed with OK, then the bill is paid with it
            self.screen, self.voucher = 'voucherinfo', first
            self.request('CreateMask', 'MessageEmpfangen', 'GS', 'Gutschein %s|Betrag %.2f' % (first.split('|')[1], total / 100.0))
        elif self.screen in ('guest', 'account', 'room', 'fw', 'voucherinfo', 'sign'):
            self.close_bill(self.voucher if self.screen == 'voucherinfo' else first, self.screen == 'sign')
        elif self.screen == 'table' and first == 'REKO':
            self.screen = 'reko'
            self.request('CreateMask', 'Rekorr', lines=self.bills)
        elif self.screen == 'reko':
            self.screen = 'table'
            self.request('CreateMask', 'Tischplan')
        elif self.screen == 'order' and first == 'SPLITT':
            self.screen, self.takeover = 'split', False
            self.request('CreateMask', 'DboxSplitten', lines=self.split_positions())
        elif self.screen == 'split' and first in ('SPLITTUM', 'UEBERNEHMEN'):
            self.moving = [l.split('|') for l in lines[1:]]
            self.screen = 'splitto'
            self.request('HandleDaten', 'DboxSplitten', 'SHOW-TISCH')
        elif self.screen == 'split' and first == 'SPLITTRE':
            # the split part gets a receipt of its own: the bill's guest count and payment follow
            rows = self.tables[self.table]
            self.part = [(rows[int(l.split('|')[0]) - 1], int(l.split('|')[1])) for l in lines[1:]]
            self.screen = 'guests'
            self.request('HandleDaten', 'RechnungsDruck', 'ANZAHLGAESTE')
        elif self.screen == 'split' and first == 'C':
            self.screen = 'table' if self.takeover else 'order'
            if self.takeover:
                self.request('CreateMask', 'Tischplan')
            else:
                self.show(self.top)
        elif self.screen == 'splitto' and (first.isdigit() and len(first) == 16 or first.startswith('T-OC|')):
            # a keyed table in hundredths, or an order card's table number
            self.split_to(int(first) if first.isdigit() else int(first[5:].strip()) * 100)
        elif self.screen == 'splitto' and first == 'C':
            self.screen = 'split'
            self.request('CreateMask', 'DboxSplitten', 'MB' if self.takeover else '', lines=self.split_positions())
        elif self.screen == 'order' and first == 'R-RETR':
            self.screen = 'retr'
            self.request('CreateMask', 'RetrZi')
        elif self.screen == 'retr' and first.startswith('+') and any(r.startswith(first[1:].strip() + '|') for r in self.ROOMS):
            # a room number: the guests booked on the room, by name
            self.screen = 'budisp'
            self.request('CreateMask', 'ZimmerList', '', 'BUDISP', lines=[r for r in self.ROOMS if r.startswith(first[1:].strip() + '|')])
        elif self.screen == 'order' and first == 'MB':
            self.screen = 'message'
            self.request('CreateMask', 'MessageEmpfangen', lines=['Tisch %d: Gast wartet' % (self.table // 100)])
        elif self.screen == 'order' and first == 'PRINFO':
            # every article of the table: number|text|price|group|side-dish card|four empty lines
            self.screen = 'info'
            arnrs = sorted(set(p[0] for p in self.tables.get(self.table, [])))
            self.request('CreateMask', 'ProduktInfo', lines=['%s|%s|%010d|%s|%s||||' % (a, self.article(a)[4], self.price(a), self.article(a)[2],
                                                                                    'Beilagen: ' + self.article(a)[7] if self.article(a)[7].strip() else '') for a in arnrs])
        elif self.screen == 'order' and first == 'BON':
            # the rows not yet sent to the kitchen, then marked printed
            new = [p for p in self.tables.get(self.table, []) if not p[4]]
            self.write(os.path.join(os.path.dirname(self.dir), 'OM', 'KUECHE-%s.rec' % self.ws), ['Tisch %d' % (self.table // 100)] +
                       ['%d x %s' % (p[2], p[1]) for p in new])
            for p in new:
                p[4] = 'J'
            self.request('PrintToRFPrinterStation', '', 'KUECHE')
            self.request('ShowDboxDiv', '', '', 'Bon an Kueche')
            self.show(self.top)
        elif self.screen in ('retr', 'budisp', 'message', 'info'):
            self.screen = 'order'
            self.show(self.top)
        else:
            return False
        return True

    # Menu card touches, operators, the function menu and the dialog each function opens, and the
    # articles whose booking the till completes with a question to the terminal.
    MENUCARD = ['11|1001', '12|2001']
    OPERATORS = ['1|Anna', '2|Bernd']
    FUNCTIONS = ['BONST|Bon storno', 'ZEIT|Zeit buchen', 'PDRUCK|Drucker', 'AR|Abrechnung', 'BUSBON|Bus-Bon', 'ENDE|Ende']
    DIALOGS = {'T-BONST': ('DboxTischnummer', []), 'T-ZEIT': ('Dbox2Buttons', ['Kommen', 'Gehen']), 'T-PDRUCK': ('DboxHks', []),
               'T-AR': ('Dbox4Buttons', ['Bar', 'Karte', 'CHIP', 'Abbruch']), 'T-BUSBON': ('DboxReadChip', [])}
    ASK = {'2002': 'SHOW-PREIS', '2003': 'SHOW-ARTEXT', '3002': 'SHOW-MENGEBEILAGE', '2004': 'SHOW-FAX'}

    def ask_article(self, arnr, article):
        """After a booking: asks what the article needs (price, text, quantity, sketch), offers the
        side dishes of an article with a side-dish card, or shows the table again."""
        rows = self.tables[self.table]
        if arnr in self.ASK:
            self.screen, self.asking = 'ask', (self.ASK[arnr], rows[-1])
            fax = os.path.abspath(os.path.join(self.dir, 'FAX%d.bmp' % len(rows))) if arnr == '2004' else ''
            self.request('HandleDaten', 'Bonierfenster', self.ASK[arnr], fax)
            return
        self.show()
        sides = [a.split('|') for a in self.articles if a.split('|')[5] == 'BEIL']
        if article[7].strip() and article[8:9] == ['1']:
            # a menu's side dishes are picked as a group: number|text||||widths of text and price
            self.screen = 'sides'
            self.request('CreateMask', 'DboxBeilagen', 'BEILAGENGRUPPE', lines=['%s|%s||||12|6' % (a[3], a[4]) for a in sides])
        elif article[7].strip():
            self.screen = 'sides'
            self.request('CreateMask', 'DboxBeilagen', lines=['%s|%s||%04d' % (a.split('|')[3], a.split('|')[4], len(rows))
                                                              for a in self.articles if a.split('|')[5] == 'BEIL'])

    def answer_screens(self, first, lines):
        """Chef login, open tables, functions and dialogs, and the order window's other answers.
        True when the answer was taken here."""
        key, _, data = first.partition('|')
        value = data.rstrip('|')
        rows = self.tables.get(self.table, [])
        if self.screen == 'chef' and key == 'OK':
            ok = value == '0042'
            self.screen = 'table' if ok else 'chef'
            if not ok:
                self.request('KasseSetMBOX', '', '', 'Code falsch', 'Anmeldung', 3)
            self.request('CreateMask', 'Tischplan' if ok else 'DboxChef', '' if ok else STAFF['42'])
        elif self.screen == 'chef' and first == 'K-KEDISP':
            self.screen = 'operators'
            self.request('LoadBDToOM', lines=self.OPERATORS)
            self.request('CreateMask', 'DboxChef', 'SHOWBD')
        elif self.screen == 'operators':
            self.screen = 'chef'
            self.request('CreateMask', 'DboxChef', STAFF['42'])
        elif self.screen == 'chef' and first == 'C':
            self.screen = 'login'
            self.request('CreateMask', 'Anmeldung')
        elif self.screen == 'table' and first == 'O-TI':
            # an open table: table|table number in hundredths (the field the bridge sends back)|staff|total
            self.screen = 'open'
            self.request('CreateMask', 'BelegteTische', lines=['%d|%d|%s|%d' % (t // 100, t, self.owner.get(t), sum(p[2] * p[3] for p in r))
                                                               for t, r in sorted(self.tables.items()) if r])
        elif self.screen == 'open':
            self.screen = 'table'
            if first != 'C':
                return False  # the picked table is opened as one keyed in
            self.request('CreateMask', 'Tischplan')
        elif self.screen == 'table' and first == 'FUNKT':
            self.screen = 'functions'
            self.request('CreateMask', 'DboxFunktionen', lines=self.FUNCTIONS)
        elif self.screen == 'functions' and first in self.DIALOGS:
            self.screen = 'dialog'
            self.request('CreateMask', self.DIALOGS[first][0], lines=self.DIALOGS[first][1])
        elif self.screen == 'functions' and first == 'ENDE':
            self.screen = 'login'
            self.request('CreateMask', 'Anmeldung')
        elif self.screen in ('functions', 'dialog'):
            self.screen = 'table'
            self.request('CreateMask', 'Tischplan')
        elif self.screen == 'ask':
            cmd, row = self.asking
            if key == 'OK' and cmd == 'SHOW-PREIS':
                row[3] = int(value)
            elif key == 'OK' and cmd == 'SHOW-ARTEXT':
                row[1] = value
            elif key == 'OK' and cmd == 'SHOW-MENGEBEILAGE':
                row[2] = int(value)
            elif key == 'OK' and cmd == 'SHOW-MENGESTORNO':
                row[2] -= int(value)
            elif key == 'OK' and cmd == 'SHOW-FAX' and os.path.exists(self.asking_fax()):
                row[1] += ' (Skizze)'
            self.tables[self.table] = [p for p in rows if p[2] != 0]
            self.screen = 'order'
            self.show(self.top)
        elif self.screen == 'sides':
            for pick in lines[1:]:  # a group's picks: quantity|article number|
                q, nr = pick.split('|')[:2]
                rows.append([nr, self.article(nr)[4], int(q), self.price(nr), ''])
            self.screen = 'order'
            self.show(self.top)
        elif self.screen == 'order' and key == 'UPDATETI':
            f = value.split('|')
            rows[int(f[3]) - 1][2] = int(f[1]) * (-1 if f[0] == '-' else 1)
            self.show(self.top)
        elif self.screen == 'order' and key == 'STORNO':
            row = rows[int(value.split('|')[0]) - 1]
            self.screen, self.asking = 'ask', ('SHOW-MENGESTORNO', row)
            self.request('HandleDaten', 'Bonierfenster', 'SHOW-MENGESTORNO', str(row[2]))
        elif self.screen == 'order' and key in ('PGUP', 'PGDN'):
            # the page after the last row shown, or the 8 rows before the first one shown
            self.show(int(value) if key == 'PGDN' else int(value) - 9)
        elif self.screen == 'order' and first == 'ZOOM':
            self.request('KasseSetMBOX', 'Bonierfenster', '', ', '.join('%d %s' % (p[2], p[1]) for p in rows), 'Tisch %d' % (self.table // 100), 3)
            self.show(self.top)
        elif self.screen == 'order' and first == 'W-BON':
            self.request('KasseAnforderungDBOX', 'Bonierfenster')
            self.show(self.top)
        elif self.screen == 'order' and first == 'SA-NR':
            self.request('KasseAnforderungMBOX', 'Bonierfenster', '', '', 'Beleg 000125')
            self.show(self.top)
        elif self.screen == 'order' and first == 'ENDRE':
            self.screen = 'table'
            self.request('CreateMask', 'Tischplan')
        else:
            return False
        return True

    def asking_fax(self):
        return os.path.join(self.dir, 'FAX%d.bmp' % (self.tables[self.table].index(self.asking[1]) + 1))

    def close_bill(self, payment, signed=False):
        """The bill of the open table (or of the split receipt's part), kept as OM<ws>.rec for the
        terminal's belt printer and in the invoice-correction list; a signed bill carries the line
        Sign.bmp where the guest's signature is printed."""
        billed = self.billed()
        total = sum(p[2] * p[3] for p in billed)
        rows = ['Tisch %d' % (self.table // 100)] + ['%3d %-18s %8.2f' % (p[2], p[1], p[2] * p[3] / 100.0) for p in billed]
        rows += ['Summe %24.2f' % (total / 100.0), 'Bezahlt: ' + payment] + (['Sign.bmp'] if signed else [])
        self.write(os.path.join(os.path.dirname(self.dir), 'OM', 'OM%s.rec' % self.ws), rows)
        self.bills.append('%06d|%d|T%d %s|%d' % (len(self.bills) + 1, self.table, self.table // 100, self.payment.split('|')[0].strip(), total))
        for p, q in self.part or [(p, p[2]) for p in self.tables.get(self.table, [])]:
            p[2] -= q
        self.tables[self.table] = [p for p in self.tables.get(self.table, []) if p[2] != 0]
        self.part = None
        self.request('HandleDaten', 'RechnungsDruck', 'OMG')
        if self.tables[self.table]:
            self.screen = 'order'
            self.show(self.top)
        else:
            self.tables.pop(self.table)
            self.screen = 'table'
            self.request('CreateMask', 'Tischplan')

    def split_to(self, table):
        """Moves the split quantities ("position|quantity" lines) to the target table."""
        target = self.tables.setdefault(table, [])
        rows = list(self.tables.get(self.table, []))
        for f in self.moving:
            p = rows[int(f[0]) - 1]
            p[2] -= int(f[1])
            target.append([p[0], p[1], int(f[1]), p[3], p[4]])
        self.owner.setdefault(table, self.staff)
        self.tables[self.table] = [p for p in self.tables[self.table] if p[2] != 0]
        if self.takeover:
            # taken over: the staff goes on at the table the positions went to
            self.table, self.owner[table], self.takeover = table, self.staff, False
        self.screen = 'order'
        self.show()

    def run(self):
        print('ready', flush=True)
        while True:
            for name in sorted(glob.glob(os.path.join(self.dir, 'OMPC*.txt'))):
                with open(name, encoding=ENC) as f:
                    lines = [l.rstrip('\r\n') for l in f]
                self.answer(lines)
                os.remove(name)
            operator = os.path.join(self.dir, 'KASSE.txt')
            if os.path.exists(operator):
                with open(operator, encoding=ENC) as f:
                    for command in f.read().split():
                        self.request(command, lines=self.articles if command == 'LoadWarengruppen' else ())
                os.remove(operator)
            pcom = os.path.join(self.dir, 'PCOM.txt')
            if self.queue and not os.path.exists(pcom):
                self.write(pcom, self.queue.pop(0))
            time.sleep(0.05)


if __name__ == '__main__':
    Kassa(sys.argv[1], sys.argv[2]).run()
