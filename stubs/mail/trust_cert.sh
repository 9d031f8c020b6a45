#!/usr/bin/env bash
# Makes a certificate for the mail server's host name (smtp.gmail.com, pointed at 127.0.0.1) and
# has this machine trust it (needs root). Usage: bash stubs/mail/trust_cert.sh [folder]
set -euo pipefail
DIR="${1:-/tmp/smtp-cert}"
mkdir -p "$DIR"
if [ ! -f "$DIR/cert.pem" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=smtp.gmail.com" \
        -addext "subjectAltName=DNS:smtp.gmail.com" -keyout "$DIR/key.pem" -out "$DIR/cert.pem" 2> /dev/null
fi
cp "$DIR/cert.pem" /usr/local/share/ca-certificates/station-smtp.crt
update-ca-certificates > /dev/null
