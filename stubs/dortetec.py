#!/usr/bin/env python3
"""Stand-in for the Dortetec marketplace's SOAP service, for local runs and tests.

One HTTP endpoint on a loopback port that takes the operation from the element under the SOAP Body and
works on its own state, loaded from stubs/dortetec.json (users and pending orders). It answers as a PHP
SoapServer does (rpc/encoded SOAP 1.1). Usage: dortetec.py [--port 18088]
"""
import argparse
import json
import os
import secrets
import threading
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

DATA = os.path.join(os.path.dirname(os.path.abspath(__file__)), 'dortetec.json')
ENVELOPE = ('<?xml version="1.0" encoding="UTF-8"?>\n<SOAP-ENV:Envelope xmlns:SOAP-ENV="http://schemas.xmlsoap.org/soap/envelope/"'
            ' xmlns:ns1="{ns}" xmlns:xsd="http://www.w3.org/2001/XMLSchema" xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance"'
            ' xmlns:SOAP-ENC="http://schemas.xmlsoap.org/soap/encoding/"'
            ' SOAP-ENV:encodingStyle="http://schemas.xmlsoap.org/soap/encoding/"><SOAP-ENV:Body>{body}</SOAP-ENV:Body></SOAP-ENV:Envelope>')


OPERACOES = ('buscarPedidos', 'aceitarPedido', 'faturarPedido', 'entregarNF', 'cancelarNota', 'NFPedido',
             'informarNFDevolucao', 'informarEstoque')


class Erro(Exception):
    pass


class Fault(Exception):
    pass


def local(tag):
    return tag.rsplit('}', 1)[-1]


def field(element, name):
    """The text of the first element under element with that local name ('' when absent)."""
    found = next((e for e in element.iter() if local(e.tag) == name), None)
    return (found.text or '').strip() if found is not None else ''


def encode(name, value):
    if isinstance(value, list):
        items = ''.join(encode('item', v) for v in value)
        return '<%s SOAP-ENC:arrayType="ns1:Item[%d]" xsi:type="SOAP-ENC:Array">%s</%s>' % (name, len(value), items, name)
    if isinstance(value, dict):
        return '<%s xsi:type="SOAP-ENC:Struct">%s</%s>' % (name, ''.join(encode(k, v) for k, v in value.items()), name)
    kind = 'xsd:int' if isinstance(value, int) else 'xsd:string'
    return '<%s xsi:type="%s">%s</%s>' % (name, kind, escape(str(value)), name)


def nota(nf_xml):
    """Key and number of an NF-e XML."""
    try:
        nf = ET.fromstring(nf_xml)
    except ET.ParseError as e:
        raise Erro('XML da NF invalido: %s' % e)
    inf = next((e for e in nf.iter() if local(e.tag) == 'infNFe'), None)
    chave = field(nf, 'chNFe') or (inf.get('Id', '')[3:] if inf is not None else '')
    numero = field(nf, 'nNF')
    if not chave or not numero:
        raise Erro('NF sem chave ou numero')
    return chave, numero


class Marketplace:
    def __init__(self, data):
        self.usuarios = {u['email']: u['senha'] for u in data['usuarios']}
        self.pedidos = {p['cod_pedido']: p for p in data['pedidos']}
        self.pendentes = set(self.pedidos)
        self.tokens, self.notas, self.devolucoes, self.estoque = {}, {}, {}, {}
        self.lock = threading.Lock()

    def call(self, op, req):
        with self.lock:
            if op == 'logar':
                return self.logar(field(req, 'email'), field(req, 'pwd'))
            if field(req, 'token') not in self.tokens:
                raise Erro('Token invalido ou expirado')
            if op not in OPERACOES:
                raise Fault('Operacao desconhecida: %s' % op)
            return getattr(self, op)(req)

    def logar(self, email, senha):
        if email not in self.usuarios or self.usuarios[email] != senha:
            raise Fault('Login ou senha invalidos')
        token = secrets.token_hex(16)
        self.tokens[token] = email
        return token

    def buscarPedidos(self, req):
        pedidos = []
        for cod in sorted(self.pendentes):
            p = dict(self.pedidos[cod])
            p['itens'] = [dict(i, valor_total=i['quantidade'] * i['valor_unitario']) for i in p['itens']]
            pedidos.append(p)
        return {'status': 'OK', 'message': '%d pedido(s) pendente(s)' % len(pedidos), 'pedidos': pedidos}

    def aceitarPedido(self, req):
        cod = int(field(req, 'id_pedido') or 0)
        if cod not in self.pendentes:
            raise Erro('Pedido %d nao encontrado entre os pendentes' % cod)
        self.pendentes.discard(cod)
        pedido = self.pedidos[cod]
        pedido['aceito'] = field(req, 'aceite').upper() in ('S', 'SIM', 'TRUE', '1')
        if pedido['aceito']:
            pedido['nro_pedido_distribuidor'] = field(req, 'nro_pedido_distribuidor')
            pedido['previsao_entrega'] = field(req, 'previsao_entrega')
            return ok('Pedido %d aceito: pedido do distribuidor %s, entrega prevista %s'
                      % (cod, pedido['nro_pedido_distribuidor'], pedido['previsao_entrega']))
        return ok('Pedido %d recusado: %s' % (cod, field(req, 'motivo')))

    def faturarPedido(self, req):
        cod = int(field(req, 'id_pedido') or 0)
        if not self.pedidos.get(cod, {}).get('aceito'):
            raise Erro('Pedido %d nao esta aceito' % cod)
        chave, numero = nota(field(req, 'nf_xml'))
        self.notas[chave] = {'numero': numero, 'pedido': cod, 'situacao': 'FATURADA'}
        return ok('Pedido %d faturado com a NF %s (chave %s)' % (cod, numero, chave))

    def entregarNF(self, req):
        chave = field(req, 'chave_nf')
        if chave not in self.notas:
            raise Erro('NF de chave %s nao encontrada' % chave)
        self.notas[chave]['entrega'] = field(req, 'data_recebimento')
        return ok('NF %s entregue em %s' % (self.notas[chave]['numero'], self.notas[chave]['entrega']))

    def cancelarNota(self, req):
        chave, numero = field(req, 'chave'), field(req, 'numero_nota')
        if self.notas.get(chave, {}).get('numero') != numero:
            raise Erro('NF %s de chave %s nao encontrada' % (numero, chave))
        self.notas[chave]['situacao'] = 'CANCELADA'
        return ok('NF %s cancelada' % numero)

    def NFPedido(self, req):
        chave, numero = nota(field(req, 'nf_xml'))
        self.notas.setdefault(chave, {'numero': numero, 'situacao': 'FATURADA'})
        return ok('NF %s (chave %s) registrada' % (numero, chave))

    def informarNFDevolucao(self, req):
        chave, numero = nota(field(req, 'nf_xml'))
        self.devolucoes[chave] = numero
        return ok('NF de devolucao %s (chave %s) registrada' % (numero, chave))

    def informarEstoque(self, req):
        cnpj = field(req, 'cnpj')
        itens = [i for i in req.iter() if local(i.tag) == 'item']
        for i in itens:
            self.estoque[(cnpj, field(i, 'ean'), field(i, 'lote'))] = int(field(i, 'quantidade') or 0)
        return ok('%d item(ns) de estoque registrado(s) para o CNPJ %s' % (len(itens), cnpj))


def ok(message):
    return {'status': 'OK', 'message': message}


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, *args):
        pass

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get('Content-Length', 0)))
        status, ns, op = 200, 'urn:dortetec', 'Fault'
        try:
            root = ET.fromstring(body)
            req = next(iter(next(e for e in root.iter() if local(e.tag) == 'Body')))
            op, ns = local(req.tag), req.tag[1:].split('}')[0] if req.tag.startswith('{') else ns
            result = self.server.marketplace.call(op, req)
            reply = '<ns1:%sResponse>%s</ns1:%sResponse>' % (op, encode('return', result), op)
        except Erro as e:
            reply = '<ns1:%sResponse>%s</ns1:%sResponse>' % (op, encode('return', {'status': 'ERRO', 'message': str(e)}), op)
        except (Fault, ET.ParseError, StopIteration, ValueError) as e:
            status = 500
            reply = ('<SOAP-ENV:Fault><faultcode>SOAP-ENV:Client</faultcode><faultstring>%s</faultstring></SOAP-ENV:Fault>'
                     % escape(str(e) or 'Requisicao SOAP invalida'))
        data = ENVELOPE.format(ns=escape(ns, {'"': '&quot;'}), body=reply).encode('utf-8')
        self.send_response(status)
        self.send_header('Content-Type', 'text/xml; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument('--port', type=int, default=int(os.environ.get('DORTETEC_PORT', 18088)))
    args = parser.parse_args()
    with open(DATA, encoding='utf-8') as f:
        marketplace = Marketplace(json.load(f))
    server = ThreadingHTTPServer(('127.0.0.1', args.port), Handler)
    server.marketplace = marketplace
    print('Dortetec stand-in on http://127.0.0.1:%d/server' % args.port, flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
