#!/usr/bin/env bash
# Runs Debian's sshd (openssh-server) on 127.0.0.1 in the foreground, with its own config and host key
# under BASE/etc and the test account sftptest (password sftptest-pw) chrooted to BASE/root, so that "/" is
# the account's home and in/ and out/ (its own) serve both relative and absolute paths. Run as root.
#   bash sshd.sh [BASE=/srv/dalrodex-sftp] [PORT=2222]
set -euo pipefail
base=${1:-/srv/dalrodex-sftp}
port=${2:-2222}
id sftptest >/dev/null 2>&1 || useradd -M -d / -s /usr/sbin/nologin sftptest || id sftptest >/dev/null
echo 'sftptest:sftptest-pw' | chpasswd
mkdir -p "$base/etc" "$base/root/in" "$base/root/out" /run/sshd
chown root:root "$base" "$base/root"
chmod 755 "$base" "$base/root"
chown sftptest "$base/root/in" "$base/root/out"
[ -f "$base/etc/host_key" ] || ssh-keygen -q -t rsa -b 2048 -N '' -f "$base/etc/host_key"
touch "$base/etc/authorized_keys"
cat > "$base/etc/sshd_config" <<CONFIG
ListenAddress 127.0.0.1
Port $port
HostKey $base/etc/host_key
PidFile $base/etc/sshd.pid
UsePAM no
PasswordAuthentication yes
AuthorizedKeysFile $base/etc/authorized_keys
StrictModes no
Subsystem sftp internal-sftp
Match User sftptest
    ChrootDirectory $base/root
    ForceCommand internal-sftp
CONFIG
exec /usr/sbin/sshd -D -e -f "$base/etc/sshd_config"
