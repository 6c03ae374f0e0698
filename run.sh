#!/bin/bash
# Builds, brings up both stand-ins and starts the program: ./run.sh noservice|setup|service
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q
bash stubs/dentrix/setup.sh
[ -f stubs/ums/state.json ] || cp stubs/ums/sample.json stubs/ums/state.json
python3 stubs/ums/ums.py 8765 stubs/ums/state.json &
trap "kill $!" EXIT
sleep 1
export LD_LIBRARY_PATH="$PWD/stubs/dentrix"
cd src/bin/Debug/net48
case "$1" in
    service) rm -f ELDANORDentrix.lock; mono-service --no-daemon -l:ELDANORDentrix.lock ELDANORDentrix.exe ;;
    *) mono ELDANORDentrix.exe "$1" ;;
esac
