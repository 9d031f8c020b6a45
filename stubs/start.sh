#!/usr/bin/env bash
# Starts the stand-ins, then the station program (example/Station) on the robot stand-in's port.
# Usage: bash stubs/start.sh [robot type RS|RC|RX|RK|CR|AAC] [project type Robotools|Robotest|Devtools]
set -euo pipefail
cd "$(dirname "$0")/.."
ROBOT_TYPE="${1:-RC}"
PROJECT_TYPE="${2:-Robotools}"
LINK=/tmp/robot

bash stubs/hosts.sh
python3 stubs/sqlserver/sqlserver.py &
SQL_PID=$!
/usr/bin/python3 stubs/files/file_servers.py &
FILES_PID=$!
bash stubs/mail/trust_cert.sh
/usr/bin/python3 stubs/mail/smtp_server.py &
MAIL_PID=$!
python3 stubs/priority/priority.py &
ERP_PID=$!
python3 stubs/robot/robot.py --type "$ROBOT_TYPE" --serial "${ROBOT_TYPE}0001234" --link "$LINK" &
ROBOT_PID=$!
trap 'kill $ROBOT_PID $SQL_PID $FILES_PID $MAIL_PID $ERP_PID 2>/dev/null || true' EXIT
for _ in $(seq 50); do [ -L "$LINK" ] && break; sleep 0.1; done

dotnet run --project example/Station -- "$PROJECT_TYPE" "$LINK"
