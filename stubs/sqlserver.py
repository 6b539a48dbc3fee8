#!/usr/bin/env python3
"""Stand-in for SQL Server, for running and testing Herramienta_Soporte where no SQL Server exists.

It is not SQL Server: it speaks enough TDS (7.4) for Mono's SqlClient, keeps each database as an
SQLite file in a data folder, and runs on SQLite the T-SQL that the tool sends, translated. It
answers from its own state the server views that the tool reads (sys.databases, sys.objects, ...),
and keeps its logins (with their default language) and the state of each database in
<data>/servidor.json.

    python3 stubs/sqlserver.py --port 1433 --data DIR [SCRIPT | DATABASE:SCRIPT ...]

Each SCRIPT is T-SQL with batches separated by GO (CREATE DATABASE, USE, CREATE LOGIN, ...); with
DATABASE: it runs in that database, created if missing. The scripts run before the server listens.
"""
import argparse
import datetime
import json
import os
import re
import socketserver
import sqlite3
import struct
import threading

ESTADO_LOCK = threading.RLock()
ARGS = None

# ---------------------------------------------------------------------------------------------
# Server state: logins and databases
# ---------------------------------------------------------------------------------------------


def ruta_estado():
    return os.path.join(ARGS.data, "servidor.json")


def leer_estado():
    with ESTADO_LOCK:
        if os.path.exists(ruta_estado()):
            with open(ruta_estado(), encoding="utf-8") as f:
                return json.load(f)
        return {"logins": {}, "bases": {}}


def guardar_estado(estado):
    with ESTADO_LOCK:
        with open(ruta_estado(), "w", encoding="utf-8") as f:
            json.dump(estado, f, ensure_ascii=False, indent=1)


def ruta_bd(nombre):
    return os.path.join(ARGS.data, nombre.lower() + ".db")


def existe_bd(nombre):
    return nombre.lower() == "master" or os.path.exists(ruta_bd(nombre))


class ErrorSql(Exception):
    def __init__(self, mensaje, numero=50000, clase=16):
        Exception.__init__(self, mensaje)
        self.numero = numero
        self.clase = clase


# ---------------------------------------------------------------------------------------------
# T-SQL to SQLite
# ---------------------------------------------------------------------------------------------

TOKEN = re.compile(r"""
    (?P<espacio>\s+|--[^\n]*|/\*.*?\*/)
  | (?P<cadena>N?'(?:[^']|'')*')
  | (?P<corchete>\[[^\]]*\])
  | (?P<comillas>"[^"]*")
  | (?P<numero>\d+(?:\.\d*)?)
  | (?P<nombre>@@?\w+|[\w#]+)
  | (?P<operador><>|<=|>=|!=|\|\||.)
""", re.S | re.X)

INICIO_SENTENCIA = {"CREATE", "INSERT", "UPDATE", "DELETE", "SELECT", "USE", "ALTER", "DROP", "IF"}
TEXTO_CAST = ("VARCHAR", "NVARCHAR", "CHAR", "NCHAR")
TIPOS_TEXTO = re.compile(r"^N?(VAR)?CHAR$|^N?TEXT$|^SYSNAME$", re.I)


def tokens(sql):
    """[kind, text] pairs; comments and spaces dropped, brackets turned into double quotes."""
    lista = []
    for m in TOKEN.finditer(sql):
        tipo = m.lastgroup
        texto = m.group()
        if tipo == "espacio":
            continue
        if tipo == "cadena" and texto[0] in "nN":
            texto = texto[1:]
        if tipo == "corchete":
            tipo, texto = "comillas", '"' + texto[1:-1] + '"'
        lista.append([tipo, texto])
    return lista


def es(token, *palabras):
    return token is not None and token[0] == "nombre" and token[1].upper() in palabras


def unir(lista):
    return " ".join(t[1] for t in lista)


def sentencias(sql):
    """Splits a batch into statements: at ';' and where a statement keyword starts a new one."""
    resultado, actual, nivel = [], [], 0
    for i, t in enumerate(sql):
        if t[1] == "(":
            nivel += 1
        elif t[1] == ")":
            nivel -= 1
        if nivel == 0 and t[1] == ";":
            if actual:
                resultado.append(actual)
            actual = []
            continue
        if nivel == 0 and actual and es(t, *INICIO_SENTENCIA):
            primera = actual[0][1].upper()
            anterior = actual[-1]
            sigue = not (primera == "IF"
                         or (t[1].upper() == "SELECT" and (es(anterior, "UNION", "ALL")
                             or (primera == "INSERT" and not any(es(x, "VALUES") for x in actual)))))
            if sigue:
                resultado.append(actual)
                actual = []
        actual.append(t)
    if actual:
        resultado.append(actual)
    return resultado


def pareja(lista, i, paso=1):
    """Index of the parenthesis that matches the one at i: forwards from '(', backwards (paso -1) from ')'."""
    nivel = 0
    for j in range(i, len(lista) if paso > 0 else -1, paso):
        nivel += {"(": paso, ")": -paso}.get(lista[j][1], 0)
        if nivel == 0:
            return j
    raise ErrorSql("Faltan paréntesis")


def es_texto(lista, i, hacia_atras):
    """True when the operand next to a '+' at i is text: a literal or a CAST to (N)VARCHAR."""
    j = i - 1 if hacia_atras else i + 1
    if j < 0 or j >= len(lista):
        return False
    if lista[j][0] == "cadena":
        return True
    if hacia_atras and lista[j][1] == ")":
        k = pareja(lista, j, -1)
        return k > 0 and es(lista[k - 1], "CAST") and any(es(x, *TEXTO_CAST) for x in lista[k:j])
    if not hacia_atras and es(lista[j], "CAST"):
        return any(es(x, *TEXTO_CAST) for x in lista[j:pareja(lista, j + 1)])
    return False


class Traductor:
    """Rewrites one T-SQL statement for SQLite, for the session it belongs to."""

    def __init__(self, sesion):
        self.sesion = sesion

    def nombres_de_tres_partes(self, lista):
        salida = []
        i = 0
        while i < len(lista):
            t = lista[i]
            # db.dbo.tabla, dbo.tabla
            if (t[0] in ("nombre", "comillas") and i + 4 < len(lista) and lista[i + 1][1] == "."
                    and es(lista[i + 2], "DBO") and lista[i + 3][1] == "."):
                base = t[1].strip('"')
                if base.lower() == self.sesion.base.lower():
                    salida.append(lista[i + 4])
                else:
                    salida += [["nombre", self.sesion.adjuntar(base)], [".", "."], lista[i + 4]]
                i += 5
                continue
            if es(t, "DBO") and i + 2 < len(lista) and lista[i + 1][1] == "." and (i == 0 or lista[i - 1][1] != "."):
                i += 2
                continue
            salida.append(t)
            i += 1
        return salida

    def expresiones(self, lista):
        sesion = self.sesion
        salida = []
        for i, t in enumerate(lista):
            arriba = t[1].upper()
            if t[0] == "nombre" and arriba == "@@LANGUAGE":
                t = ["cadena", citar(sesion.idioma())]
            elif t[0] == "nombre" and arriba == "SYSTEM_USER":
                t = ["cadena", citar(sesion.usuario)]
            elif es(t, "ISNULL") and i + 1 < len(lista) and lista[i + 1][1] == "(":
                t = ["nombre", "IFNULL"]
            elif es(t, "SCOPE_IDENTITY"):
                t = ["nombre", "last_insert_rowid"]
            elif es(t, "MAX") and i > 0 and lista[i - 1][1] == "(" and i + 1 < len(lista) and lista[i + 1][1] == ")":
                # NVARCHAR(MAX) -> NVARCHAR(2147483647): SQLite only takes numbers there.
                t = ["numero", "2147483647"]
            elif t[1] == "+" and (es_texto(lista, i, True) or es_texto(lista, i, False)):
                t = ["operador", "||"]
            salida.append(t)
        return salida

    def crear_tabla(self, lista):
        """IDENTITY becomes AUTOINCREMENT; text columns compare without case, as SQL Server does."""
        salida = []
        i = 0
        while i < len(lista):
            t = lista[i]
            if es(t, "INT", "BIGINT") and i + 1 < len(lista) and es(lista[i + 1], "IDENTITY"):
                k = pareja(lista, i + 2) if i + 2 < len(lista) and lista[i + 2][1] == "(" else i + 1
                salida.append(["nombre", "INTEGER"])
                resto = lista[k + 1:k + 3]
                if len(resto) == 2 and es(resto[0], "PRIMARY") and es(resto[1], "KEY"):
                    salida += resto + [["nombre", "AUTOINCREMENT"]]
                    k += 2
                i = k + 1
                continue
            salida.append(t)
            if t[0] == "nombre" and TIPOS_TEXTO.match(t[1]) and i > 0 and lista[i - 1][1] not in ("(", "AS"):
                if i + 1 < len(lista) and lista[i + 1][1] == "(":
                    k = pareja(lista, i + 1)
                    salida += lista[i + 1:k + 1]
                    i = k
                salida += [["nombre", "COLLATE"], ["nombre", "NOCASE"]]
            i += 1
        return salida

    def update_from(self, lista):
        """UPDATE a SET ... FROM t1 a JOIN t2 b ON c WHERE w  ->  UPDATE t1 AS a SET ... FROM t2 AS b WHERE (c) AND (w)"""
        destino = lista[1][1].strip('"').lower()
        i_from = next(i for i, t in enumerate(lista) if es(t, "FROM"))
        i_where = next((i for i, t in enumerate(lista) if es(t, "WHERE") and i > i_from), len(lista))
        asignaciones, nivel, parte = [], 0, lista[3:i_from]
        i = 0
        while i < len(parte):
            # s.columna = ... -> columna = ...
            if nivel == 0 and (i == 0 or parte[i - 1][1] == ",") and i + 2 < len(parte) and parte[i + 1][1] == ".":
                i += 2
                continue
            nivel += {"(": 1, ")": -1}.get(parte[i][1], 0)
            asignaciones.append(parte[i])
            i += 1
        tablas, condicion, actual = [], [], []
        parte = lista[i_from + 1:i_where]
        j = 0
        while j < len(parte):
            t = parte[j]
            if es(t, "INNER", "LEFT", "OUTER"):
                j += 1
                continue
            if es(t, "JOIN"):
                tablas.append(actual)
                actual = []
            elif es(t, "ON"):
                tablas.append(actual)
                actual = None
                condicion = parte[j + 1:]
                break
            else:
                actual.append(t)
            j += 1
        if actual:
            tablas.append(actual)

        def alias(tabla):
            sin_as = [x for x in tabla if not es(x, "AS")]
            return sin_as[0][1], (sin_as[1][1] if len(sin_as) > 1 else sin_as[0][1])

        tablas = [alias(t) for t in tablas]
        objetivo = next(t for t in tablas if t[1].strip('"').lower() == destino)
        otras = [t for t in tablas if t is not objetivo]
        texto = "UPDATE %s AS %s SET %s" % (objetivo[0], objetivo[1], unir(asignaciones))
        if otras:
            texto += " FROM " + ", ".join("%s AS %s" % t for t in otras)
        filtros = [unir(condicion)] if condicion else []
        if i_where < len(lista):
            filtros.append(unir(lista[i_where + 1:]))
        if filtros:
            texto += " WHERE " + " AND ".join("(%s)" % f for f in filtros)
        return texto

    def traducir(self, lista):
        lista = self.expresiones(self.nombres_de_tres_partes(lista))
        primera = lista[0][1].upper()
        if primera == "CREATE" and es(lista[1], "TABLE"):
            lista = self.crear_tabla(lista)
        elif primera == "ALTER" and es(lista[1], "TABLE") and es(lista[3], "ADD") and not es(lista[4], "COLUMN", "CONSTRAINT", "PRIMARY"):
            lista = self.crear_tabla(lista[:4] + [["nombre", "COLUMN"]] + lista[4:])
        elif primera == "UPDATE" and any(es(t, "FROM") for t in lista):
            return self.update_from(lista)
        elif primera == "SELECT":
            lista = self.ordenar_sin_mayusculas(lista)
        return unir(lista)

    @staticmethod
    def ordenar_sin_mayusculas(lista):
        """ORDER BY without case, as the server's collation does: each term gets COLLATE NOCASE."""
        inicio = next((i for i in range(len(lista) - 1) if es(lista[i], "ORDER") and es(lista[i + 1], "BY")), None)
        if inicio is None:
            return lista
        orden, nivel = lista[:inicio + 2], 0
        for t in lista[inicio + 2:] + [[",", ","]]:
            nivel += {"(": 1, ")": -1}.get(t[1], 0)
            if nivel == 0 and (t[1] == "," or es(t, "ASC", "DESC")) and not es(orden[-1], "ASC", "DESC"):
                orden.append(["nombre", "COLLATE NOCASE"])
            orden.append(t)
        return orden[:-1]


def citar(texto):
    return "'" + str(texto).replace("'", "''") + "'"


# ---------------------------------------------------------------------------------------------
# SQL functions and the sys views
# ---------------------------------------------------------------------------------------------

def patron_like(patron):
    """T-SQL LIKE (%, _, [a-z], [^a]) as a regular expression, case-insensitive."""
    salida, i = "", 0
    while i < len(patron):
        c = patron[i]
        if c == "%":
            salida += ".*"
        elif c == "_":
            salida += "."
        elif c == "[" and "]" in patron[i + 1:]:
            j = patron.index("]", i + 1)
            clase = patron[i + 1:j]
            salida += "[" + ("^" + re.escape(clase[1:]) if clase.startswith("^") else re.escape(clase).replace("\\-", "-")) + "]"
            i = j
        else:
            salida += re.escape(c)
        i += 1
    return re.compile(salida + r"\Z", re.S | re.I)


PATRONES = {}


def like(patron, valor, escape=None):
    if patron is None or valor is None:
        return None
    if patron not in PATRONES:
        PATRONES[patron] = patron_like(patron)
    return 1 if PATRONES[patron].match(str(valor)) else 0


TIPOS_SQL = [("int", 56, 4), ("bigint", 127, 8), ("smallint", 52, 2), ("tinyint", 48, 1), ("bit", 104, 1),
             ("float", 62, 8), ("real", 59, 4), ("decimal", 106, 17), ("numeric", 108, 17), ("money", 60, 8),
             ("datetime", 61, 8), ("date", 40, 3), ("datetime2", 42, 8), ("char", 175, 8000), ("varchar", 167, 8000),
             ("text", 35, 16), ("nchar", 239, 8000), ("nvarchar", 231, 8000), ("ntext", 99, 16),
             ("sysname", 231, 256), ("binary", 173, 8000), ("varbinary", 165, 8000), ("image", 34, 16)]
ID_TIPO = {nombre: numero for nombre, numero, _ in TIPOS_SQL if nombre != "sysname"}


def id_tipo(declarado):
    nombre = re.sub(r"\(.*", "", (declarado or "").strip().split(" ")[0].lower())
    return ID_TIPO.get(nombre, 56 if "int" in nombre else ID_TIPO["nvarchar"])


def a_fecha(valor):
    texto = valor.decode() if isinstance(valor, bytes) else str(valor)
    texto = texto.replace("T", " ").strip()
    for formato in ("%Y-%m-%d %H:%M:%S.%f", "%Y-%m-%d %H:%M:%S", "%Y-%m-%d %H:%M", "%Y-%m-%d", "%Y%m%d"):
        try:
            return datetime.datetime.strptime(texto, formato)
        except ValueError:
            pass
    return texto


sqlite3.register_converter("DATETIME", a_fecha)
sqlite3.register_converter("DATETIME2", a_fecha)
sqlite3.register_converter("DATE", a_fecha)


def texto_fecha(fecha):
    return fecha.strftime("%Y-%m-%d %H:%M:%S.") + "%03d" % (fecha.microsecond // 1000)


class Sesion:
    """One client connection: its login, its current database and its SQLite connection."""

    def __init__(self, usuario):
        self.usuario = usuario
        self.base = None
        self.conexion = None
        self.adjuntas = set()

    def idioma(self):
        return leer_estado()["logins"].get(self.usuario, {}).get("idioma", "us_english")

    def usar(self, base):
        if not existe_bd(base):
            raise ErrorSql("No se puede abrir la base de datos \"%s\" solicitada por el inicio de sesión." % base, 4060, 11)
        datos = leer_estado()["bases"].get(base.lower(), {})
        if datos.get("estado", "ONLINE") != "ONLINE":
            raise ErrorSql("La base de datos '%s' no se puede abrir porque está sin conexión." % base, 942, 14)
        if self.conexion:
            self.conexion.close()
        self.base = base
        self.adjuntas = set()
        ruta = ":memory:" if base.lower() == "master" else ruta_bd(base)
        self.conexion = sqlite3.connect(ruta, detect_types=sqlite3.PARSE_DECLTYPES, isolation_level=None, check_same_thread=False)
        c = self.conexion
        c.create_function("like", 2, like)
        c.create_function("like", 3, like)
        c.create_function("GETDATE", 0, lambda: texto_fecha(datetime.datetime.now()))
        c.create_function("LEN", 1, lambda v: None if v is None else len(str(v).rstrip(" ")))
        c.create_function("SERVERPROPERTY", 1, self.propiedad)
        c.create_function("SCHEMA_NAME", 1, lambda i: "dbo")
        c.create_function("FILEPROPERTY", 2, self.propiedad_fichero)
        c.create_function("OBJECTPROPERTY", 2, self.propiedad_objeto)
        c.execute("ATTACH ':memory:' AS sys")

    def adjuntar(self, base):
        """Another database, for a three-part name."""
        alias = base.lower()
        if alias not in self.adjuntas:
            if not os.path.exists(ruta_bd(base)):
                raise ErrorSql("El nombre de base de datos '%s' no existe." % base, 911)
            self.conexion.execute("ATTACH ? AS \"%s\"" % alias, (ruta_bd(base),))
            self.adjuntas.add(alias)
        return '"%s"' % alias

    @staticmethod
    def propiedad(nombre):
        return {"productversion": ARGS.version, "productlevel": ARGS.nivel, "edition": ARGS.edicion}.get(str(nombre).lower())

    def paginas(self):
        c = self.conexion
        return c.execute("PRAGMA main.page_count").fetchone()[0] * c.execute("PRAGMA main.page_size").fetchone()[0] // 8192

    def propiedad_fichero(self, nombre, propiedad):
        return self.paginas() if str(propiedad).lower() == "spaceused" and str(nombre).lower() == self.base.lower() else None

    def propiedad_objeto(self, id_objeto, propiedad):
        if str(propiedad).lower() != "tablehasprimarykey":
            return None
        fila = self.conexion.execute("SELECT tiene_pk FROM sys.tables WHERE object_id = ?", (id_objeto,)).fetchone()
        return fila[0] if fila else None

    def vistas_sys(self):
        """Fills the sys views from the data folder and from SQLite's own schema."""
        c = self.conexion
        c.executescript("""
            DROP TABLE IF EXISTS sys.databases; DROP TABLE IF EXISTS sys.objects; DROP TABLE IF EXISTS sys.tables;
            DROP TABLE IF EXISTS sys.columns; DROP TABLE IF EXISTS sys.types; DROP TABLE IF EXISTS sys.database_files;
            CREATE TABLE sys.databases (name TEXT COLLATE NOCASE, database_id INT, state_desc TEXT, user_access_desc TEXT);
            CREATE TABLE sys.objects (object_id INT, name TEXT COLLATE NOCASE, schema_id INT, type TEXT, type_desc TEXT);
            CREATE TABLE sys.tables (object_id INT, name TEXT COLLATE NOCASE, schema_id INT, tiene_pk INT);
            CREATE TABLE sys.columns (object_id INT, name TEXT COLLATE NOCASE, column_id INT, system_type_id INT, user_type_id INT);
            CREATE TABLE sys.types (name TEXT COLLATE NOCASE, system_type_id INT, user_type_id INT, max_length INT);
            CREATE TABLE sys.database_files (file_id INT, name TEXT COLLATE NOCASE, type_desc TEXT, size INT);
        """)
        bases = leer_estado()["bases"]
        nombres = ["master"] + sorted(f[:-3] for f in os.listdir(ARGS.data) if f.endswith(".db"))
        for i, nombre in enumerate(nombres, 1):
            datos = bases.get(nombre, {})
            c.execute("INSERT INTO sys.databases VALUES (?, ?, ?, ?)",
                      (datos.get("nombre", nombre), i, datos.get("estado", "ONLINE"), datos.get("acceso", "MULTI_USER")))
        c.executemany("INSERT INTO sys.types VALUES (?, ?, ?, ?)", [(n, t, t if n != "sysname" else 256, l) for n, t, l in TIPOS_SQL])
        tablas = c.execute("SELECT rowid, name FROM main.sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%'").fetchall()
        for id_tabla, tabla in tablas:
            columnas = c.execute("PRAGMA main.table_info(\"%s\")" % tabla).fetchall()
            c.execute("INSERT INTO sys.objects VALUES (?, ?, 1, 'U', 'USER_TABLE')", (id_tabla, tabla))
            c.execute("INSERT INTO sys.tables VALUES (?, ?, 1, ?)", (id_tabla, tabla, 1 if any(col[5] for col in columnas) else 0))
            for col in columnas:
                tipo = id_tipo(col[2])
                c.execute("INSERT INTO sys.columns VALUES (?, ?, ?, ?, ?)", (id_tabla, col[1], col[0] + 1, tipo, tipo))
        if self.base.lower() != "master":
            c.execute("INSERT INTO sys.database_files VALUES (1, ?, 'ROWS', ?)", (self.base, self.paginas()))

    # -----------------------------------------------------------------------------------------

    def ejecutar_lote(self, sql, parametros=None):
        """Runs a batch; yields (columns, rows, count) per statement. Errors raise ErrorSql."""
        for sentencia in sentencias(tokens(sql)):
            yield self.ejecutar(sentencia, parametros or {})

    def ejecutar(self, lista, parametros):
        primera = lista[0][1].upper()
        texto = unir(lista)
        if primera == "USE":
            self.usar(lista[1][1].strip('"'))
            return None, None, -1
        if primera == "IF":
            k = pareja(lista, 1) if lista[1][1] == "(" else next(i for i, t in enumerate(lista) if es(t, *INICIO_SENTENCIA) and i > 1) - 1
            condicion = lista[1:k + 1]
            columnas, filas, _ = self.ejecutar([["nombre", "SELECT"], ["nombre", "CASE WHEN"]] + condicion + [["nombre", "THEN 1 ELSE 0 END"]], parametros)
            if filas[0][0]:
                return self.ejecutar(lista[k + 1:], parametros)
            return None, None, -1
        with ESTADO_LOCK:
            orden = self.orden_servidor(primera, lista)
        if orden is not None:
            return orden
        if re.search(r"\bsys\s*\.", texto, re.I):
            self.vistas_sys()
        sql = Traductor(self).traducir(lista)
        try:
            cursor = self.conexion.execute(sql, {k: v for k, v in parametros.items() if re.search("@" + re.escape(k) + r"\b", sql, re.I)})
        except sqlite3.Error as e:
            raise ErrorSql("%s (%s)" % (e, sql))
        if cursor.description is None:
            return None, None, cursor.rowcount
        columnas = [d[0] for d in cursor.description]
        filas = cursor.fetchall()
        return columnas, filas, len(filas)

    def orden_servidor(self, primera, lista):
        """Statements about the server: databases and logins. None when it is not one."""
        texto = unir(lista)
        estado = leer_estado()
        if primera == "CREATE" and es(lista[1], "DATABASE"):
            nombre = lista[2][1].strip('"')
            if existe_bd(nombre):
                raise ErrorSql("La base de datos '%s' ya existe." % nombre, 1801)
            sqlite3.connect(ruta_bd(nombre)).close()
            estado["bases"][nombre.lower()] = {"nombre": nombre, "estado": "ONLINE", "acceso": "MULTI_USER"}
        elif primera == "ALTER" and es(lista[1], "DATABASE"):
            datos = estado["bases"].setdefault(lista[2][1].strip('"').lower(), {"nombre": lista[2][1].strip('"')})
            valor = lista[-1][1].upper()
            datos["estado" if valor in ("ONLINE", "OFFLINE") else "acceso"] = valor
        elif primera in ("CREATE", "ALTER") and es(lista[1], "LOGIN"):
            nombre = lista[2][1].strip('"')
            opciones = dict((m.group(1).upper(), m.group(2).strip("'\"")) for m in
                            re.finditer(r"(PASSWORD|DEFAULT_LANGUAGE)\s*=\s*('(?:[^']|'')*'|\S+?)(?=\s*,|\s*$)", texto, re.I))
            login = estado["logins"].setdefault(nombre, {}) if primera == "CREATE" else estado["logins"].get(nombre)
            if login is None:
                raise ErrorSql("No se puede modificar el inicio de sesión '%s' porque no existe." % nombre, 15151)
            if "PASSWORD" in opciones:
                login["clave"] = opciones["PASSWORD"].replace("''", "'")
            if "DEFAULT_LANGUAGE" in opciones:
                login["idioma"] = opciones["DEFAULT_LANGUAGE"]
        else:
            return None
        guardar_estado(estado)
        return None, None, -1


# ---------------------------------------------------------------------------------------------
# TDS
# ---------------------------------------------------------------------------------------------

COLACION = bytes.fromhex("0904d00034")
TAM_PAQUETE = 4096


def b_varchar(texto):
    datos = texto.encode("utf-16-le")
    return bytes([len(texto)]) + datos


def us_varchar(texto):
    return struct.pack("<H", len(texto)) + texto.encode("utf-16-le")


def env_change(tipo, nuevo, viejo=b""):
    cuerpo = bytes([tipo]) + nuevo + viejo
    return b"\xe3" + struct.pack("<H", len(cuerpo)) + cuerpo


def token_error(mensaje, numero, clase):
    mensaje = mensaje[:2000]
    cuerpo = struct.pack("<iBB", numero, 1, clase) + us_varchar(mensaje) + b_varchar("SOPORTE") + b_varchar("") + struct.pack("<i", 1)
    return b"\xaa" + struct.pack("<H", len(cuerpo)) + cuerpo


def token_done(estado, filas=0):
    return b"\xfd" + struct.pack("<HHQ", estado, 0xC1, max(filas, 0))


def plp(datos):
    """PLP value (the (max) types): total length, one chunk, terminator."""
    if datos is None:
        return b"\xff" * 8
    if not datos:
        return struct.pack("<QI", 0, 0)
    return struct.pack("<QI", len(datos), len(datos)) + datos + struct.pack("<I", 0)


def tipo_columna(valores):
    """TDS type of a result column, from the values it holds."""
    presentes = [v for v in valores if v is not None]
    if presentes and all(isinstance(v, (int, bool)) for v in presentes):
        return "int" if all(-2 ** 31 <= v < 2 ** 31 for v in presentes) else "bigint"
    if presentes and all(isinstance(v, (int, float)) for v in presentes):
        return "float"
    if presentes and all(isinstance(v, bytes) for v in presentes):
        return "binary"
    if presentes and all(isinstance(v, datetime.datetime) for v in presentes):
        return "datetime"
    if any(len(str(v)) > 4000 for v in presentes):
        return "maxtext"
    return "text"


def metadatos(columnas, tipos):
    salida = b"\x81" + struct.pack("<H", len(columnas))
    for nombre, tipo in zip(columnas, tipos):
        salida += struct.pack("<IH", 0, 0x09)  # UserType, flags: nullable, updatable unknown
        salida += {"int": b"\x26\x04", "bigint": b"\x26\x08", "float": b"\x6d\x08", "datetime": b"\x6f\x08",
                   "binary": b"\xa5\xff\xff", "maxtext": b"\xe7\xff\xff" + COLACION,
                   "text": b"\xe7\x40\x1f" + COLACION}[tipo]
        nombre = nombre if re.match(r"^[\w ]{1,128}$", nombre or "") else ""
        salida += b_varchar(nombre)
    return salida


def valor_fila(valor, tipo):
    if tipo in ("int", "bigint", "float", "datetime"):
        if valor is None:
            return b"\x00"
        if tipo == "int":
            return b"\x04" + struct.pack("<i", int(valor))
        if tipo == "bigint":
            return b"\x08" + struct.pack("<q", int(valor))
        if tipo == "float":
            return b"\x08" + struct.pack("<d", float(valor))
        base = datetime.datetime(1900, 1, 1)
        dias = (valor.date() - base.date()).days
        medianoche = datetime.datetime.combine(valor.date(), datetime.time())
        tics = round((valor - medianoche).total_seconds() * 300)
        return b"\x08" + struct.pack("<iI", dias, tics)
    if tipo == "binary":
        return plp(None if valor is None else bytes(valor))
    if valor is None:
        return plp(None) if tipo == "maxtext" else b"\xff\xff"
    datos = (texto_fecha(valor) if isinstance(valor, datetime.datetime) else str(valor)).encode("utf-16-le")
    return plp(datos) if tipo == "maxtext" else struct.pack("<H", len(datos)) + datos


def resultado_tds(columnas, filas):
    tipos = [tipo_columna([f[i] for f in filas]) for i in range(len(columnas))]
    salida = bytearray(metadatos(columnas, tipos))
    for fila in filas:
        salida += b"\xd1"
        for valor, tipo in zip(fila, tipos):
            salida += valor_fila(valor, tipo)
    return bytes(salida)


class Lector:
    def __init__(self, datos, pos=0):
        self.datos, self.pos = datos, pos

    def leer(self, n):
        parte = self.datos[self.pos:self.pos + n]
        self.pos += n
        return parte

    def u8(self):
        return self.leer(1)[0]

    def u16(self):
        return struct.unpack("<H", self.leer(2))[0]

    def u32(self):
        return struct.unpack("<I", self.leer(4))[0]

    def u64(self):
        return struct.unpack("<Q", self.leer(8))[0]

    def b_varchar(self):
        return self.leer(self.u8() * 2).decode("utf-16-le")

    def plp(self):
        total = self.u64()
        if total == 0xFFFFFFFFFFFFFFFF:
            return None
        datos = b""
        while True:
            n = self.u32()
            if n == 0:
                return datos
            datos += self.leer(n)

    def parametro(self):
        """One RPC parameter: (name without '@', Python value)."""
        nombre = self.b_varchar().lstrip("@")
        self.u8()  # status
        tipo = self.u8()
        if tipo in (0xE7, 0xEF, 0xA7, 0xAF):  # NVARCHAR, NCHAR, VARCHAR, CHAR
            maximo = self.u16()
            self.leer(5)
            texto = tipo in (0xE7, 0xEF)
            if maximo == 0xFFFF:
                datos = self.plp()
            else:
                n = self.u16()
                datos = None if n == 0xFFFF else self.leer(n)
            return nombre, None if datos is None else datos.decode("utf-16-le" if texto else "latin-1")
        if tipo in (0x63, 0x23):  # NTEXT, TEXT
            self.u32()
            self.leer(5)
            n = self.u32()
            return nombre, None if n == 0xFFFFFFFF else self.leer(n).decode("utf-16-le" if tipo == 0x63 else "latin-1")
        if tipo in (0xA5, 0xAD):  # VARBINARY, BINARY
            maximo = self.u16()
            if maximo == 0xFFFF:
                return nombre, self.plp()
            n = self.u16()
            return nombre, None if n == 0xFFFF else self.leer(n)
        if tipo in (0x26, 0x68, 0x6D, 0x6F):  # INTN, BITN, FLTN, DATETIMEN
            self.u8()
            n = self.u8()
            datos = self.leer(n)
            if n == 0:
                return nombre, None
            if tipo == 0x6D:
                return nombre, struct.unpack("<d" if n == 8 else "<f", datos)[0]
            if tipo == 0x6F:
                dias, tics = struct.unpack("<iI", datos)
                fecha = datetime.datetime(1900, 1, 1) + datetime.timedelta(days=dias, milliseconds=round(tics * 10 / 3))
                return nombre, texto_fecha(fecha)
            return nombre, int.from_bytes(datos, "little", signed=True)
        if tipo in (0x6A, 0x6C):  # DECIMALN, NUMERICN
            self.u8()
            self.u8()
            escala = self.u8()
            n = self.u8()
            if n == 0:
                return nombre, None
            datos = self.leer(n)
            valor = int.from_bytes(datos[1:], "little") / 10 ** escala
            return nombre, valor if datos[0] else -valor
        raise ErrorSql("Tipo de parámetro no admitido: 0x%02X" % tipo)


class Manejador(socketserver.BaseRequestHandler):

    def leer_mensaje(self):
        tipo, datos = None, b""
        while True:
            cabecera = self.recibir(8)
            if cabecera is None:
                return None, None
            tipo, estado, longitud = struct.unpack(">BBH", cabecera[:4])
            datos += self.recibir(longitud - 8) or b""
            if estado & 0x01:
                return tipo, datos

    def recibir(self, n):
        datos = b""
        while len(datos) < n:
            parte = self.request.recv(n - len(datos))
            if not parte:
                return None
            datos += parte
        return datos

    def enviar(self, tipo, datos):
        paquete = 1
        for i in range(0, max(len(datos), 1), TAM_PAQUETE - 8):
            trozo = datos[i:i + TAM_PAQUETE - 8]
            fin = 1 if i + TAM_PAQUETE - 8 >= len(datos) else 0
            self.request.sendall(struct.pack(">BBHHBB", tipo, fin, len(trozo) + 8, 0, paquete % 256, 0) + trozo)
            paquete += 1

    def handle(self):
        self.sesion = None
        while True:
            tipo, datos = self.leer_mensaje()
            if tipo is None:
                break
            if tipo == 0x12:
                self.prelogin()
            elif tipo == 0x10:
                if not self.login(datos):
                    break
            elif tipo == 0x01:
                lector = Lector(datos)
                lector.pos = lector.u32()
                self.responder(datos[lector.pos:].decode("utf-16-le"), {})
            elif tipo == 0x03:
                self.rpc(datos)
            elif tipo == 0x06:
                self.enviar(0x04, token_done(0x20))
            else:
                self.enviar(0x04, token_done(0))
        if self.sesion and self.sesion.conexion:
            self.sesion.conexion.close()

    def prelogin(self):
        # VERSION, ENCRYPTION = 2 (not supported), INSTOPT, THREADID, MARS
        opciones = [(0, bytes([15, 0, 7, 208, 0, 0])), (1, b"\x02"), (2, b"\x00"), (3, b"\x00\x00\x00\x00"), (4, b"\x00")]
        pos = len(opciones) * 5 + 1
        cabecera, cuerpo = b"", b""
        for codigo, valor in opciones:
            cabecera += struct.pack(">BHH", codigo, pos + len(cuerpo), len(valor))
            cuerpo += valor
        self.enviar(0x04, cabecera + b"\xff" + cuerpo)

    def login(self, datos):
        lector = Lector(datos)

        def campo(posicion):
            lector.pos = posicion
            inicio, largo = lector.u16(), lector.u16()
            return datos[inicio:inicio + largo * 2]

        usuario = campo(40).decode("utf-16-le")
        clave = bytes((((b ^ 0xA5) << 4) & 0xF0) | ((b ^ 0xA5) >> 4) for b in campo(44)).decode("utf-16-le")
        base = campo(68).decode("utf-16-le") or "master"
        login = leer_estado()["logins"].get(usuario)
        if login is None or login.get("clave") != clave:
            self.enviar(0x04, token_error("Error de inicio de sesión del usuario '%s'." % usuario, 18456, 14) + token_done(0x02))
            return False
        self.sesion = Sesion(usuario)
        try:
            self.sesion.usar(base)
        except ErrorSql as e:
            self.enviar(0x04, token_error(str(e), e.numero, e.clase) + token_done(0x02))
            return False
        respuesta = (env_change(1, b_varchar(base), b_varchar("master"))
                     + env_change(7, bytes([len(COLACION)]) + COLACION, b"\x00")
                     + env_change(2, b_varchar(self.sesion.idioma()), b_varchar(""))
                     + env_change(4, b_varchar(str(TAM_PAQUETE)), b_varchar(str(TAM_PAQUETE))))
        nombre = b_varchar("Microsoft SQL Server")
        cuerpo = b"\x01" + bytes.fromhex("74000004") + nombre + bytes([15, 0, 7, 208])
        respuesta += b"\xad" + struct.pack("<H", len(cuerpo)) + cuerpo + token_done(0)
        self.enviar(0x04, respuesta)
        return True

    def rpc(self, datos):
        lector = Lector(datos)
        lector.pos = lector.u32()
        if lector.u16() == 0xFFFF:
            procedimiento = lector.u16()
        else:
            lector.pos -= 2
            procedimiento = lector.b_varchar()
        lector.u16()  # option flags
        parametros = []
        try:
            while lector.pos < len(datos):
                parametros.append(lector.parametro())
        except ErrorSql as e:
            self.enviar(0x04, token_error(str(e), e.numero, e.clase) + token_done(0x02))
            return
        if procedimiento != 10 or not parametros:
            self.enviar(0x04, token_error("Procedimiento no admitido: %s" % procedimiento, 2812, 16) + token_done(0x02))
            return
        self.responder(parametros[0][1], dict(parametros[2:]))

    def responder(self, sql, parametros):
        respuesta = bytearray()
        resultados = []
        try:
            for resultado in self.sesion.ejecutar_lote(sql, parametros):
                resultados.append(resultado)
        except Exception as e:
            if not isinstance(e, ErrorSql):
                e = ErrorSql("%s: %s" % (type(e).__name__, e))
            for columnas, filas, cuenta in resultados:
                respuesta += self.resultado(columnas, filas, cuenta, True)
            respuesta += token_error(str(e), e.numero, e.clase) + token_done(0x02)
            self.enviar(0x04, bytes(respuesta))
            return
        for i, (columnas, filas, cuenta) in enumerate(resultados):
            respuesta += self.resultado(columnas, filas, cuenta, i < len(resultados) - 1)
        if not resultados:
            respuesta += token_done(0)
        self.enviar(0x04, bytes(respuesta))

    @staticmethod
    def resultado(columnas, filas, cuenta, mas):
        salida = resultado_tds(columnas, filas) if columnas is not None else b""
        estado = (0x01 if mas else 0) | (0x10 if cuenta >= 0 else 0)
        return salida + token_done(estado, cuenta)


# ---------------------------------------------------------------------------------------------

def ejecutar_script(ruta, base):
    sesion = Sesion("sa")
    sesion.usar("master")
    if base:
        if not existe_bd(base):
            list(sesion.ejecutar_lote("CREATE DATABASE " + base))
        sesion.usar(base)
    with open(ruta, encoding="utf-8-sig") as f:
        texto = f.read()
    for lote in re.split(r"^\s*GO\s*$", texto, flags=re.M | re.I):
        if lote.strip():
            list(sesion.ejecutar_lote(lote))
    sesion.conexion.close()


class Servidor(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True


def main():
    global ARGS
    parser = argparse.ArgumentParser(description="Sustituto de SQL Server sobre SQLite")
    parser.add_argument("--port", type=int, default=1433)
    parser.add_argument("--data", required=True)
    parser.add_argument("--version", default="15.0.2000.5")
    parser.add_argument("--nivel", default="RTM")
    parser.add_argument("--edicion", default="Express Edition (64-bit)")
    parser.add_argument("scripts", nargs="*")
    ARGS = parser.parse_args()
    os.makedirs(ARGS.data, exist_ok=True)
    for script in ARGS.scripts:
        base, _, ruta = script.rpartition(":") if not os.path.exists(script) else ("", "", script)
        ejecutar_script(ruta, base or None)
    servidor = Servidor(("127.0.0.1", ARGS.port), Manejador)
    print("Escuchando en 127.0.0.1:%d" % servidor.server_address[1], flush=True)
    servidor.serve_forever()


if __name__ == "__main__":
    main()
