#!/usr/bin/env bash
# O Firebird 3 do Debian (firebird3.0-server) para o modo CommercePlus com TipoBancoDados Firebird:
#  1. inicia o servidor (fbguard, como o usuário firebird) se nada responde na porta 3050 desta rede;
#  2. deixa a senha do SYSDBA conhecida, a das configurações (stubs/appsettings/CommercePlusFirebird.json):
#     se ela não entra, troca a senha da instalação (/etc/firebird/3.0/SYSDBA.password) por ela e atualiza o arquivo;
#  3. cria o banco a partir de stubs/Firebird/erp.sql, se ele ainda não existe.
# Rodar de novo não muda nada (um banco que já existe fica como está); com --recriar o banco é apagado e criado de
# novo, vazio (os testes fazem isso antes de cada teste). Precisa de root (inicia o servidor como firebird).
# Um servidor por máquina: os arquivos de trava (/tmp/firebird) e o banco de segurança são um só, então um servidor
# iniciado noutra rede (ip netns) tem de ser parado antes de iniciar outro.
# Uso: stubs/Firebird/iniciar.sh [--recriar] [banco.fdb]
set -euo pipefail
aqui="$(cd "$(dirname "$0")" && pwd)"
recriar=0
if [ "${1:-}" = "--recriar" ]; then recriar=1; shift; fi
banco="${1:-/var/lib/firebird/3.0/data/commerceplus.fdb}"
senha="masterkey"
arquivoSenha=/etc/firebird/3.0/SYSDBA.password

responde() { (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null; }

if ! responde; then
  install -d -o firebird -g firebird -m 0770 /run/firebird3.0 /tmp/firebird
  runuser -u firebird -- /usr/sbin/fbguard -daemon -forever -pidfile /run/firebird3.0/firebird.pid
  for _ in $(seq 1 50); do responde && break; sleep 0.2; done
  responde || { echo "O servidor Firebird não respondeu na porta 3050" >&2; exit 1; }
fi

entra() { fbsvcmgr localhost:service_mgr -user SYSDBA -password "$1" info_server_version >/dev/null 2>&1; }
if ! entra "$senha"; then
  instalacao="$(sed -n 's/^ISC_PASSWORD="\{0,1\}\([^"]*\)"\{0,1\}$/\1/p' "$arquivoSenha")"
  fbsvcmgr localhost:service_mgr -user SYSDBA -password "$instalacao" action_modify_user sec_username SYSDBA sec_password "$senha"
  sed -i "s/^ISC_PASSWORD=.*/ISC_PASSWORD=\"$senha\"/" "$arquivoSenha"
fi

if [ "$recriar" = 1 ] && [ -e "$banco" ]; then
  echo "DROP DATABASE;" | isql-fb -q -bail -user SYSDBA -password "$senha" "localhost:$banco"
fi
if [ ! -e "$banco" ]; then
  script="$(mktemp)"
  trap 'rm -f "$script"' EXIT
  { echo "SET NAMES UTF8;"
    echo "CREATE DATABASE 'localhost:$banco' USER 'SYSDBA' PASSWORD '$senha' PAGE_SIZE 8192 DEFAULT CHARACTER SET UTF8;"
    cat "$aqui/erp.sql"; } > "$script"
  isql-fb -q -bail -i "$script"
fi
