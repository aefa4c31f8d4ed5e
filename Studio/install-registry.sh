#!/bin/sh
# Applies Studio.reg (or the .reg file given) to Mono's registry: HKLM keys become folders under
# /etc/mono/registry/LocalMachine (writable as root; $MONO_REGISTRY_PATH/LocalMachine where Mono is
# given another machine store), HKCU keys folders under
# ~/.mono/registry/CurrentUser, each with its string values in values.xml. Key names are lower case.
set -e
reg="${1:-$(dirname "$0")/Studio.reg}"
tr -d '\r' < "$reg" | awk -v hklm="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine" -v hkcu="$HOME/.mono/registry/CurrentUser" '
function flush() {
	if (dir != "" && values != "") {
		printf "<values>\n%s</values>\n", values > (dir "/values.xml")
		close(dir "/values.xml")
	}
	values = ""
}
function xml(s) { gsub(/&/, "\\&amp;", s); gsub(/</, "\\&lt;", s); gsub(/>/, "\\&gt;", s); return s }
/^\[/ {
	flush()
	key = substr($0, 2, length($0) - 2)
	root = key; sub(/\\.*/, "", root)
	path = key; sub(/^[^\\]*\\?/, "", path)
	gsub(/\\/, "/", path)
	dir = (root == "HKEY_LOCAL_MACHINE" ? hklm : hkcu) "/" tolower(path)
	system("mkdir -p \"" dir "\"")
	next
}
/^"[^"]*"="/ {
	name = $0; sub(/^"/, "", name); sub(/".*/, "", name)
	value = $0; sub(/^"[^"]*"="/, "", value); sub(/"$/, "", value)
	values = values "<value name=\"" xml(name) "\"\ntype=\"string\">" xml(value) "</value>\n"
}
END { flush() }
'
