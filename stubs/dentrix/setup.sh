#!/bin/bash
# Brings up the Dentrix stand-in: starts PostgreSQL, loads dentrix.sql, builds
# libDentrix.API.so and writes the Mono registry values that ReadDtxRegistryValue reads.
set -e
here="$(cd "$(dirname "$0")" && pwd)"
pg_lsclusters -h | grep -q "^15 main" || pg_createcluster 15 main >/dev/null
pg_ctlcluster 15 main status >/dev/null 2>&1 || pg_ctlcluster 15 main start
su postgres -c "psql -q -v ON_ERROR_STOP=1 -f -" < "$here/dentrix.sql" >/dev/null
gcc -shared -fPIC -o "$here/libDentrix.API.so" "$here/DentrixAPI.c"
reg="$HOME/.mono/registry/CurrentUser/software/dentrix dental systems, inc./dentrix/general"
mkdir -p "$reg"
cat > "$reg/values.xml" <<XML
<values>
<value name="ExePath" type="string">$here/</value>
<value name="Installed Version" type="string">Stand-in 1.0</value>
<value name="ServerMachineName" type="string">$(hostname)</value>
</values>
XML
