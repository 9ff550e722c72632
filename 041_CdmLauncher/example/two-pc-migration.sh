#!/bin/bash
# A whole migration between two PCs on this machine: "old" and "new", each an agent (033, full package) whose
# LaunchCDMUI starts its CDM (041), driven by the example UI client (048/example, one session per PC on stdin).
# Each PC has its own temp folder (the agent's pipe), registry, home, ports, settings and, in a mount namespace
# of its own, its own /usr/share/DDA and /usr/share/SupportAssist (the CDM's folders under CommonApplicationData).
# Builds nothing: run from the repository root after `dotnet build TorritixSuite.sln`, as root.
set -eu -o pipefail
REPO=$(pwd)
AGENT=$REPO/033_TorritixServicesSupportAssistSup/bin/Debug/net48
CDM=$REPO/041_CdmLauncher/bin/Debug/net48
CLIENT=$REPO/048_Torritix/example/bin/Debug/net48/SupportAssistUIClient.exe
RUN=$(mktemp -d "${TMPDIR:-/tmp}/two-pc-XXXXXX")
# five loopback ports from $PORT: 035's discovery, control and file channel (the old PC listens on them, the new PC
# connects to them), the troubleshoot sites of the two agents (their web sockets take the first free port from 9012)
PORT=${PORT:-47310}
export MONO_IOMAP=all LANG=en_US.UTF-8
echo "run folder: $RUN"

stop() {
    set +e
    for pc in old new; do
        [ -n "${CLIENT_PID[$pc]:-}" ] && kill "${CLIENT_PID[$pc]}" 2>/dev/null
        [ -f "$RUN/$pc/agent.lock" ] && kill "$(cat "$RUN/$pc/agent.lock")" 2>/dev/null
        # the CDM started by this run's agent
        for p in /proc/[0-9]*; do
            grep -qa "$RUN/$pc/cdm/CdmLauncher.exe" "$p/cmdline" 2>/dev/null && kill "${p#/proc/}" 2>/dev/null
        done
    done
    true
}
declare -A CLIENT_PID
trap stop EXIT
trap 'exit 1' INT TERM

# A throw-away signer for log4net.dll (the CDM starts only when it is signed).
openssl req -x509 -newkey rsa:2048 -nodes -keyout "$RUN/signer.key" -out "$RUN/signer.pem" -days 2 -subj "/CN=two-pc run signer" 2>/dev/null

# Folder $2 of the program built in $1: hard links to the build (a copy where they can't be made), own config files.
tree() {
    cp -al "$1" "$2" 2>/dev/null || { rm -rf "$2"; cp -r "$1" "$2"; }
    (cd "$1" && find . -name '*.config') | while read -r f; do rm "$2/$f"; cp "$1/$f" "$2/$f"; done
}

setup() {   # $1 = pc, $2 = troubleshoot site port
    local d=$RUN/$1
    # the user's profile has an AppData folder, as every Windows profile has (the size of drive C leaves it out)
    mkdir -p "$d"/{tmp,temp,reg,DDA,SupportAssist,C/Windows,C/Users/user/AppData}
    tree "$AGENT" "$d/agent"
    sed -i "s|\"KatanaPort\" value=\"[0-9]*\"|\"KatanaPort\" value=\"$2\"|; s|</appSettings>|  <add key=\"CdmDirectory\" value=\"$d/cdm\" />\n  <add key=\"CertificateFolder\" value=\"$d/certificates\" />\n  <add key=\"AppStateDatabase\" value=\"$d/agent.db\" />\n</appSettings>|" "$d/agent/AppSettings.config"
    tree "$CDM" "$d/cdm"
    # the file transfer tool under a name of this run (the file channel ends every process of the tool's name); a hard
    # link or a copy, as Mono names a process after the file it runs, which for a symbolic link is its target
    ln /usr/bin/rclone "$d/rclone-$1-${RUN##*-}" 2>/dev/null || cp /usr/bin/rclone "$d/rclone-$1-${RUN##*-}"
    osslsigncode sign -certs "$RUN/signer.pem" -key "$RUN/signer.key" -h sha256 -in "$CDM/log4net.dll" -out "$d/cdm/log4net.signed" >/dev/null
    mv -f "$d/cdm/log4net.signed" "$d/cdm/log4net.dll"
    # the CDM's settings: its config as built, with the locale section 035 reads and this PC's settings
    local locales='<configSections><section name="SupportedLocales" type="CalvaDex.Common.SupportedLocales, CalvaDex" /></configSections>'
    locales+='<SupportedLocales><locale location="United States" code="en-US" /></SupportedLocales>'
    local settings=
    for kv in PreCheckShellRunner=Migration.LocalShellRunner,\ CalvaDex DiscoveryPort=$PORT ControlChannelPort=$((PORT + 1)) \
        FileChannelPort=$((PORT + 2)) DiscoveryLocalAddresses=127.0.0.1 DiscoverySweepAddresses=127.0.0.1 \
        DiscoveryBroadcastAddress=127.0.0.1 EnableUdpBroadcast=false DiscoverySweepIntervalInMilliseconds=500 \
        DiscoveryConnectTimeoutInMilliseconds=2000 DriveLetterFolders=C=$d/C FileTransferUtilPath=$d/rclone-$1-${RUN##*-} \
        FileTransferWorkFolder=$d/transfer; do
        settings+="<add key=\"${kv%%=*}\" value=\"${kv#*=}\" />"
    done
    sed -i "s|<configuration>|&$locales|; s|</appSettings>|$settings&|" "$d/cdm/CdmLauncher.exe.config"
    # the agent's edition key (full package); the App Paths key every Windows has (035 lists browsers there)
    echo 'Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Torritix\SupportAssistAgent").SetValue("FullPackageInstalled", "True");
        Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths");' | MONO_REGISTRY_PATH=$d/reg csharp >/dev/null
}

start() {   # the agent of PC $1 in its own mount namespace; then its UI client session
    local d=$RUN/$1
    # the user's home on the PC's drive C (HOMEDRIVE + HOMEPATH, as Windows names it)
    env TMPDIR="$d/tmp" Temp="$d/temp" HOME="$d/C/Users/user" HOMEDRIVE=C: HOMEPATH='\Users\user' MONO_REGISTRY_PATH="$d/reg" \
        unshare -m sh -c "mount --bind '$d/DDA' /usr/share/DDA && mount --bind '$d/SupportAssist' /usr/share/SupportAssist && exec mono-service -l:'$d/agent.lock' -d:'$d/agent' SupportAssistAgent.exe"
    for i in $(seq 120); do grep -q "Communication pipe server started" "$d/temp/SupportAssistAgent/SupportAssistAgent.log" 2>/dev/null && break; sleep 1; done
    mkfifo "$d/ui.in"
    # the session's output exists before the client starts (send counts its lines at once)
    : > "$d/ui.out"
    (cd "$d" && TMPDIR="$d/tmp" exec mono "$CLIENT" - < "$d/ui.in" >> "$d/ui.out" 2>&1) &
    CLIENT_PID[$1]=$!
}

# send PC MessageID Command [message-json]: one line to that PC's UI session
send() { local pc=$1; shift; MARK[$pc]=$(wc -l < "$RUN/$pc/ui.out"); echo "$*" >&"${FD[$pc]}"; }
declare -A MARK FD=([old]=3 [new]=4)
# reply PC pattern [seconds]: the first reply since the last send that matches; printed
reply() {
    local out=$RUN/$1/ui.out line
    for i in $(seq $((${3:-120} * 2))); do
        line=$(tail -n +$((MARK[$1] + 1)) "$out" | grep -m1 -e "$2" || true)
        if [ -n "$line" ]; then echo "[$1] $line" >&2; echo "$line"; return 0; fi
        sleep 0.5
    done
    echo "[$1] no reply matching $2; the session printed:" >&2; tail -n +$((MARK[$1] + 1)) "$out" >&2
    return 1
}

mkdir -p /usr/share/DDA /usr/share/SupportAssist
setup old $((PORT + 3))
setup new $((PORT + 4))
# the old PC's folder tree to migrate (the code upper-cases selected folders: upper-case names)
mkdir -p "$RUN/old/C/DATA/DOCS/DEEP"
echo "a note" > "$RUN/old/C/DATA/NOTE.TXT"
head -c 200000 /dev/urandom > "$RUN/old/C/DATA/DOCS/PHOTO.BIN"
seq 1 5000 > "$RUN/old/C/DATA/DOCS/DEEP/NUMBERS.TXT"
start old
start new
exec 3> "$RUN/old/ui.in" 4> "$RUN/new/ui.in"

echo "== launch the CDMs"
for pc in old new; do
    send $pc LaunchCDMUI Launch
    reply $pc '"MessageType":"Response".*"Status":true' >/dev/null
done
for pc in old new; do
    for i in $(seq 120); do grep -q "Message sent to client: CDM with MessageID: Init" "$RUN/$pc/temp/SupportAssistAgent/SupportAssistAgent.log" && break; sleep 1; done
done

echo "== pre-check"
declare -A SESSION=([old]=$(cat /proc/sys/kernel/random/uuid) [new]=$(cat /proc/sys/kernel/random/uuid))
for pc in old new; do
    send $pc PreCheckUI Migration "{\"Component\":\"Migration\",\"SessionId\":\"${SESSION[$pc]}\"}"
    reply $pc '"Command":"MigrationResponse"' >/dev/null
done

echo "== pairing (the new PC enters the code the old PC shows)"
send old PairingUI Init '{"Component":"Migration","IsReconnect":false}'
send new PairingUI Init '{"Component":"Migration","IsReconnect":false,"NewPC":true}'
reply new '"Command":"VerificationCodeRequest"' >/dev/null
CODE=$(reply old '"Command":"VerificationCodeDisplay"' | sed 's/.*"VerificationCode":"\([0-9]*\)".*/\1/')
send new PairingUI VerificationCodeResponse "{\"Component\":\"Migration\",\"JobID\":\"1\",\"VerificationCode\":\"$CODE\"}"
reply new '"Command":"Confirmation".*"PairingStatus":true' >/dev/null
reply old '"Command":"Confirmation".*"PairingStatus":true' >/dev/null

S=${SESSION[new]}
echo "== compatibility"
send new CompatibilityUI Migration "{\"Component\":\"Migration\",\"SessionId\":\"$S\",\"autoPerform\":true}"
reply new '"Command":"MigrationResponse"' >/dev/null

echo "== migration info and drive mapping (old drive C selected)"
send new MigrationInfoUI Init "{\"Component\":\"Migration\",\"SessionId\":\"$S\",\"Details\":[\"DriveSpaceInfo\",\"DriveMapping\"]}"
MAPPING=$(reply new '"MessageID":"MigrationInfo","Command":"Details"' | grep -o '"DriveMapping":\[[^]]*\]' | sed 's/"Selected":false/"Selected":true/')
send new MigrationInfoUI SetDriveMapping "{\"Component\":\"Migration\",\"SessionId\":\"$S\",$MAPPING}"
reply new '"MessageType":"Ack".*"Command":"SetDriveMapping"' >/dev/null

echo "== file migration of C:\\DATA"
send new MigrationEventUI Start "{\"Component\":\"Migration\",\"SessionId\":\"$S\",$MAPPING,\"UserSettings\":[{\"ProfileId\":\"user\",\"Settings\":[]}],\"CommonFolder\":{\"SelectedPath\":[\"C:\\\\DATA\\\\\"],\"UnselectedPath\":[]}}"
reply new '"MessageID":"Migration","Command":"CompleteOnTarget"' 600 >/dev/null
reply old '"MessageID":"Migration","Command":"CompleteOnSource"' 60 >/dev/null

echo "== report"
send new MigrationEventUI Report "{\"Component\":\"Migration\",\"SessionId\":\"$S\"}"
ID=$(reply new '"Command":"ReportResponse"' | sed 's/.*"MigrationId":"\([^"]*\)".*/\1/')
send new MigrationEventUI Report "{\"Component\":\"Migration\",\"SessionId\":\"$S\",\"MigrationId\":\"$ID\"}"
reply new '"Command":"ReportResponse".*"SuccessFileCount"' >/dev/null

echo "== terminate (each CDM acks it; then the agents stop and the CDMs end on the closed link)"
for pc in old new; do
    send $pc TerminateUI CDM '{"Component":""}'
    for i in $(seq 60); do grep -q "Ack sent for messageId: Terminate" "$RUN/$pc/DDA/logs/ThisPC/ThisPC.log" && break; sleep 1; done
    grep -m1 "Ack sent for messageId: Terminate" "$RUN/$pc/DDA/logs/ThisPC/ThisPC.log" | sed "s/^/[$pc] /"
done
for pc in old new; do kill "$(cat "$RUN/$pc/agent.lock")"; done
for i in $(seq 90); do
    left=$(for p in /proc/[0-9]*; do grep -qa "$RUN/.*/cdm/CdmLauncher.exe" "$p/cmdline" 2>/dev/null && echo "${p#/proc/}"; done || true)
    [ -z "$left" ] && break; sleep 1
done
echo "CDM processes left: ${left:-none}"

echo "== files"
(cd "$RUN/old/C/DATA" && find . -type f) | while read -r f; do cmp "$RUN/old/C/DATA/$f" "$RUN/new/C/DATA/$f"; echo "same: DATA/${f#./}"; done
echo "migration done: files arrived byte-equal"
