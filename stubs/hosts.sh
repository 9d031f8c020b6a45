#!/usr/bin/env bash
# Points the host names the code names at this machine (127.0.0.1) in /etc/hosts.
set -euo pipefail
for name in sql-main.example sql-backup1.example sql-backup2.example fs-main.example fs-backup1.example fs-backup2.example erp-main.example robotoolsfsmain.synodor.example robotoolsfsback1.synodor.example robotoolsfsback2.synodor.example smtp.gmail.com; do
    grep -qE "^127\.0\.0\.1[[:space:]]+$name\$" /etc/hosts || echo "127.0.0.1 $name" >> /etc/hosts
done
