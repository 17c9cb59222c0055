#!/bin/bash
# Test command: PostgreSQL on loopback, role expert and the Expert and ExpertPhoto databases from src/Sql, then the tests under Xvfb
set -e
cd "$(dirname "$0")/.."
pg_isready -q -h 127.0.0.1 || service postgresql start
until pg_isready -q -h 127.0.0.1; do sleep 1; done
runuser -u postgres -- psql -q -c "DROP DATABASE IF EXISTS \"Expert\"" -c "DROP DATABASE IF EXISTS \"ExpertPhoto\"" -c "DROP ROLE IF EXISTS expert" -c "CREATE ROLE expert LOGIN PASSWORD 'expert'"
for base in Expert ExpertPhoto; do
    runuser -u postgres -- createdb -O expert $base
    PGPASSWORD=expert psql -q -h 127.0.0.1 -U expert -d $base -v ON_ERROR_STOP=1 -f src/Sql/$base.sql
done
xvfb-run -a dotnet test tests/ControlExpertService.Tests
