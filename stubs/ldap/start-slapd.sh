#!/usr/bin/env bash
# Stand-in for the Active Directory domain controller of the scope "nomba.test": starts Debian's slapd on
# ldap://127.0.0.1:3389/ (NOMBA_LDAP, host:port) with nomba.schema, a rootDSE carrying configurationNamingContext and
# rootDomainNamingContext, and the entries of nomba.ldif. Idempotent; run as root.  Usage: start-slapd.sh [run folder]
#   stop: kill "$(cat <run folder>/slapd.pid)"
set -euo pipefail
HERE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
RUN="${1:-/tmp/nomba-slapd}"
ADDR="${NOMBA_LDAP:-127.0.0.1:3389}"
HOST="${ADDR%:*}"; PORT="${ADDR##*:}"; [ "$PORT" = "$ADDR" ] && PORT=389
URL="ldap://$HOST:$PORT/"
SUFFIX="dc=nomba,dc=test"

answers() { ldapsearch -x -LLL -H "$URL" -s base -b "$SUFFIX" dn >/dev/null 2>&1; }

# Packages: slapd + ldap-utils, and the libldap that System.DirectoryServices.Protocols loads (libldap.so.2 / libldap-2.x.so.0).
if ! command -v slapd >/dev/null && [ ! -x /usr/sbin/slapd ] || ! command -v ldapsearch >/dev/null \
   || ! ldconfig -p | grep -E 'libldap(-2\.[456])?\.so\.[02]' >/dev/null; then
  export DEBIAN_FRONTEND=noninteractive
  echo "slapd slapd/no_configuration boolean true" | debconf-set-selections
  apt-get update -q
  LIB=libldap-2.5-0; [[ "$(apt-cache policy libldap2)" == *"Candidate: "[0-9]* ]] && LIB=libldap2
  apt-get install -y -q slapd ldap-utils "$LIB"
  # The package may have started a system slapd: stop it (ours runs from $RUN).
  { command -v service >/dev/null && service slapd stop; } >/dev/null 2>&1 || true
fi
export PATH="$PATH:/usr/sbin"

# Host names: exch1 resolves to this machine, exch2 must not resolve.
grep -Eq '^[^#]*[[:space:]]exch1\.nomba\.test([[:space:]]|$)' /etc/hosts || echo "127.0.0.1 exch1.nomba.test" >> /etc/hosts
if grep -Eq '^[^#]*[[:space:]]exch2\.nomba\.test([[:space:]]|$)' /etc/hosts; then
  sed -i -E '/^[^#]*[[:space:]]exch2\.nomba\.test([[:space:]]|$)/d' /etc/hosts
fi

if answers; then echo "slapd already answers on $URL"; exit 0; fi

# (Re)build the run folder: config, rootDSE, database.
if [ -f "$RUN/slapd.pid" ]; then kill "$(cat "$RUN/slapd.pid")" 2>/dev/null || true; sleep 1; fi
rm -rf "$RUN/db"; mkdir -p "$RUN/db"
cat > "$RUN/rootdse.ldif" <<LDIF
dn:
configurationNamingContext: cn=Configuration,$SUFFIX
rootDomainNamingContext: $SUFFIX
defaultNamingContext: $SUFFIX
schemaNamingContext: cn=Schema,cn=Configuration,$SUFFIX
LDIF
cat > "$RUN/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/inetorgperson.schema
include $HERE/nomba.schema
pidfile $RUN/slapd.pid
argsfile $RUN/slapd.args
modulepath /usr/lib/ldap
moduleload back_mdb
rootDSE $RUN/rootdse.ldif
access to * by * read
database mdb
suffix "$SUFFIX"
rootdn "cn=admin,$SUFFIX"
directory $RUN/db
maxsize 67108864
CONF
slapadd -q -f "$RUN/slapd.conf" -l "$HERE/nomba.ldif"
slapd -f "$RUN/slapd.conf" -h "$URL"
for _ in $(seq 1 50); do answers && { echo "slapd answers on $URL (run folder $RUN)"; exit 0; }; sleep 0.2; done
echo "slapd did not answer on $URL" >&2; exit 1
