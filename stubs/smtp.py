# Sustituto del servidor de correo smtp.mail.example (solo para este equipo): aiosmtpd con STARTTLS obligatorio
# y login obligatorio tras él, con la cuenta "usuario contraseña" de la variable CUENTA_SMTP. Los argumentos
# son los de aiosmtpd. Cambia dos cosas de aiosmtpd:
# - sin su límite de 1001 caracteres por línea: los informes se mandan en una sola línea;
# - admite TLS 1.0, lo único que ofrece el SmtpClient de Mono (el de .NET Framework 4.8 usa TLS 1.2).
import os, ssl, sys
from functools import partial
import aiosmtpd.main, aiosmtpd.smtp

aiosmtpd.smtp.SMTP.line_length_limit = 1 << 20

crear_contexto = ssl.create_default_context
def contexto(*args):
    c = crear_contexto(*args)
    c.minimum_version = ssl.TLSVersion.TLSv1
    c.set_ciphers("DEFAULT:@SECLEVEL=0")
    return c
ssl.create_default_context = contexto

usuario, clave = os.environ["CUENTA_SMTP"].split(" ", 1)
def login(mecanismo, login, password):
    return login == usuario.encode() and password == clave.encode()
aiosmtpd.main.SMTP = partial(aiosmtpd.smtp.SMTP, auth_required=True, auth_callback=login)

aiosmtpd.main.main(sys.argv[1:])
