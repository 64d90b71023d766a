#!/usr/bin/env bash
# The project's setup: installs what is missing (Mono, Xvfb, MariaDB, a CJK font, gcc, the zh_CN locale), starts MariaDB
# on 127.0.0.1 when it is not running, creates the database and its user from setup/settings.ini, loads
# setup/schema.sql, and lays down the platform's Access file when it is missing.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
root=$(dirname "$here")

need=()
command -v mono >/dev/null || need+=(mono-devel)
command -v xvfb-run >/dev/null || need+=(xvfb xauth)
command -v mysqld >/dev/null || [ -x /usr/sbin/mariadbd ] || need+=(mariadb-server)
[ -f /usr/share/fonts/truetype/wqy/wqy-zenhei.ttc ] || need+=(fonts-wqy-zenhei)
command -v gcc >/dev/null || need+=(gcc)
command -v locale-gen >/dev/null || need+=(locales)
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}" >/dev/null
fi

# The product's locale, so LANG=zh_CN.UTF-8 also holds for the C library (console output, Gtk)
if ! locale -a 2>/dev/null | grep -qi '^zh_CN.utf8$'; then
  sed -i 's/^# *zh_CN.UTF-8 UTF-8/zh_CN.UTF-8 UTF-8/' /etc/locale.gen
  grep -q '^zh_CN.UTF-8 UTF-8' /etc/locale.gen || echo 'zh_CN.UTF-8 UTF-8' >> /etc/locale.gen
  locale-gen >/dev/null
fi

if ! mysqladmin -uroot status >/dev/null 2>&1; then
  service mariadb start >/dev/null 2>&1 || service mysql start >/dev/null
  for _ in $(seq 30); do mysqladmin -uroot status >/dev/null 2>&1 && break; sleep 1; done
fi

setting() { grep -E "^$1=" "$here/settings.ini" | head -1 | cut -d= -f2-; }
part() { setting ConnectionString | tr ';' '\n' | grep -i "^$1=" | head -1 | cut -d= -f2-; }
db=$(part Database); user=$(part "User ID"); pass=$(part Password)
mysql -uroot <<SQL
create database if not exists \`$db\` character set utf8mb4;
create user if not exists '$user'@'localhost' identified by '$pass';
create user if not exists '$user'@'127.0.0.1' identified by '$pass';
grant all on \`$db\`.* to '$user'@'localhost';
grant all on \`$db\`.* to '$user'@'127.0.0.1';
SQL
mysql -uroot "$db" < "$here/schema.sql"

access="$root/iCSP_SM/_DataBase/telnoto/iQS/telnoto_iQS.mdb"
if [ ! -f "$access" ]; then
  mkdir -p "$(dirname "$access")"
  printf 'Standard Jet DB placeholder of the platform Access database, made by setup/setup.sh\n' > "$access"
fi
