#!/bin/bash
# Arranca en segundo plano lo que piden las pruebas y el servicio en este equipo: PostgreSQL con el usuario
# y la base de src/Conexion.dat, el sustituto de SQL Server (stubs/SqlServer) y el de correo (aiosmtpd,
# que guarda cada mensaje en /tmp/ServiceInicio/correo), y espera a que cada uno conteste.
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
    nohup /usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:25 -c aiosmtpd.handlers.Mailbox /tmp/ServiceInicio/correo > /tmp/ServiceInicio/smtp.log 2>&1 &
fi
if ! abierto 1433; then
    dotnet build stubs/SqlServer -c Release -v q -nologo
    nohup dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll 1433 db/OpenLicencias.sql > /tmp/ServiceInicio/sqlserver.log 2>&1 &
fi
for i in $(seq 60); do abierto 25 && abierto 1433 && exit 0; sleep 1; done
echo "No arrancan los sustitutos: mira /tmp/ServiceInicio/*.log" >&2
exit 1
