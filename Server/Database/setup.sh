#!/bin/bash
# Starts PostgreSQL and MariaDB (Debian's packages) on this machine and creates the start exe's
# sample database "bmsample" (user bmsample, password bmsample) on each. Run as root.
set -e
cd "$(dirname "$0")"
service postgresql start
service mariadb start
for i in $(seq 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
su postgres -c "psql -q -v ON_ERROR_STOP=1 -f -" < sample-postgresql.sql
mysql < sample-mysql.sql
