#!/usr/bin/env bash
# The start: runs the example host from the start folder bin/ the way the platform does, e.g.
#   setup/start.sh form frmRestoreDB
#   setup/start.sh message "EnterpriseInfo;4" enterprise.xml [D] [--pump]
# Screens open under Xvfb when no display is set. BACKEND_PROVIDER=SQLCLIENT switches the provider.
root=$(cd "$(dirname "$0")/.." && pwd)
export MONO_IOMAP=all LANG=zh_CN.UTF-8
if [ -z "${DISPLAY:-}" ] && [ "${1:-}" = form ]; then
  exec xvfb-run -a -s "-screen 0 1024x768x24" mono "$root/bin/Host.exe" "$@"
fi
exec mono "$root/bin/Host.exe" "$@"
