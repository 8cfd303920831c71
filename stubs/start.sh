#!/bin/bash
# Arranca en segundo plano lo que piden las pruebas y el servicio en este equipo: PostgreSQL con el usuario
# y la base de src/Conexion.dat, el sustituto de SQL Server (stubs/SqlServer, que crea las tablas de
# db/OpenLicencias.sql) y el de correo (aiosmtpd, que guarda cada mensaje en /tmp/ServiceInicio/correo),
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
    # Sin el límite de 1001 caracteres por línea de aiosmtpd: los informes se mandan en una sola línea
    nohup /usr/bin/python3 -c 'import sys, aiosmtpd.smtp, aiosmtpd.main; aiosmtpd.smtp.SMTP.line_length_limit = 1 << 20; aiosmtpd.main.main(sys.argv[1:])' -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox /tmp/ServiceInicio/correo > /tmp/ServiceInicio/smtp.log 2>&1 &
fi
if ! abierto 1433; then
    dotnet build stubs/SqlServer -c Release -v q -nologo
    nohup dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll 1433 db/OpenLicencias.sql \
        "Host=localhost;Username=${conf[3]};Password=${conf[4]};Database=${conf[1]}" > /tmp/ServiceInicio/sqlserver.log 2>&1 &
fi
for i in $(seq 60); do abierto 25 && abierto 1433 && exit 0; sleep 1; done
echo "No arrancan los sustitutos: mira /tmp/ServiceInicio/*.log" >&2
exit 1
