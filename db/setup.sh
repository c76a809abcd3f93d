#!/usr/bin/env bash
# Starts MariaDB if it is not running and creates the database `parking` from db/schema.sql
# (--fresh drops it first).
set -e
cd "$(dirname "$0")"
if ! mysqladmin ping --silent 2>/dev/null; then
  (service mariadb start || service mysql start) >/dev/null 2>&1 || (mysqld_safe >/dev/null 2>&1 &)
  for i in $(seq 30); do mysqladmin ping --silent 2>/dev/null && break; sleep 1; done
fi
mysql -uroot <<SQL
$([ "${1:-}" = --fresh ] && echo 'DROP DATABASE IF EXISTS parking;')
CREATE DATABASE IF NOT EXISTS parking DEFAULT CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'obvitix'@'%' IDENTIFIED BY 'obvitix';
CREATE USER IF NOT EXISTS 'obvitix'@'localhost' IDENTIFIED BY 'obvitix';
GRANT ALL ON parking.* TO 'obvitix'@'%';
GRANT ALL ON parking.* TO 'obvitix'@'localhost';
SQL
mysql -uroot parking < schema.sql
