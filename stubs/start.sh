#!/bin/bash
# Arranca en segundo plano lo que piden las pruebas y el servicio en este equipo: PostgreSQL con el usuario
# y la base de src/Conexion.dat, el sustituto de SQL Server (stubs/SqlServer, que crea las tablas de
# db/OpenLicencias.sql) y el de correo (stubs/smtp.py, que guarda cada mensaje en /tmp/ServiceInicio/correo),
# y espera a que cada uno conteste.
set -e
cd "$(dirname "$0")/.."
mkdir -p /tmp/ServiceInicio
mapfile -t conf < src/Conexion.dat
cluster=$(pg_lsclusters -h | head -1 | awk '{print $1, $2}')
pg_ctlcluster $cluster start 2>/dev/null || true
until pg_isready -q; do sleep 0.5; done
sql() { su postgres -c "psql -qtAc \"$1\""; }
[ "$(sql "SELECT 1 FROM pg_roles WHERE rolname='${conf[3]}'")" = 1 ] || sql "CREATE ROLE \\\"${conf[3]}\\\" LOGIN PASSWORD '${conf[4]}'"
[ "$(sql "SELECT 1 FROM pg_database WHERE datname='${conf[1]}'")" = 1 ] || sql "CREATE DATABASE \\\"${conf[1]}\\\" OWNER \\\"${conf[3]}\\\""

grep -q smtp.mail.example /etc/hosts || echo "127.0.0.1 smtp.mail.example" >> /etc/hosts
abierto() { (echo > /dev/tcp/127.0.0.1/$1) 2>/dev/null; }
if ! abierto 25; then
    # STARTTLS obligatorio, con un certificado de smtp.mail.example del que se fía este equipo (también Mono)
    if [ ! -f /tmp/ServiceInicio/smtp.key ]; then
        openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=smtp.mail.example -addext subjectAltName=DNS:smtp.mail.example \
            -keyout /tmp/ServiceInicio/smtp.key -out /usr/local/share/ca-certificates/smtp.mail.example.crt 2>/dev/null
        update-ca-certificates > /dev/null 2>&1
    fi
    # La cuenta con la que entra Mail.cs (DE y PASS)
    export CUENTA_SMTP="$(sed -n 's/.*private string \(DE\|PASS\) = "\(.*\)";/\2/p' src/Mail.cs | paste -sd ' ')"
    nohup /usr/bin/python3 stubs/smtp.py -n -l 127.0.0.1:25 --tlscert /usr/local/share/ca-certificates/smtp.mail.example.crt \
        --tlskey /tmp/ServiceInicio/smtp.key -c aiosmtpd.handlers.Mailbox /tmp/ServiceInicio/correo > /tmp/ServiceInicio/smtp.log 2>&1 &
fi
if ! abierto 1433; then
    dotnet build stubs/SqlServer -c Release -v q -nologo
    nohup dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll 1433 db/OpenLicencias.sql \
        "Host=localhost;Username=${conf[3]};Password=${conf[4]};Database=${conf[1]}" > /tmp/ServiceInicio/sqlserver.log 2>&1 &
fi
for i in $(seq 60); do abierto 25 && abierto 1433 && exit 0; sleep 1; done
echo "No arrancan los sustitutos: mira /tmp/ServiceInicio/*.log" >&2
exit 1
