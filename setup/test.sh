#!/usr/bin/env bash
# The one test command: sets up (installs what is missing, starts MariaDB, loads the schema), builds every
# project into bin/, then runs every test under Xvfb with the product's runtime settings.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
bash "$root/setup/setup.sh"
cd "$root"
dotnet build Backend.slnx -nologo -v q
export MONO_IOMAP=all LANG=zh_CN.UTF-8
cd bin
status=0
xvfb-run -a -s "-screen 0 1024x768x24" mono xunit.console.exe Backend.Tests.dll -noshadow -xml test-results.xml || status=$?
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("test-results.xml").getroot().find("assembly")
print("%s passed, %s failed, %s skipped" % (a.get("passed"), int(a.get("failed")) + int(a.get("errors")), a.get("skipped")))
PY
exit $status
