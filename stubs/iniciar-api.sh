#!/usr/bin/env bash
# Inicia, nesta máquina, a API (IntegracaoB2B.Api) num modo, sobre os substitutos: o app das plataformas (stubs/Plataformas)
# em segundo plano e, no modo CommercePlus com Firebird, o servidor Firebird do Debian.
# Uso: stubs/iniciar-api.sh <Modo> [pasta de execução]   (Modo = nome de um arquivo de stubs/appsettings)
# A pasta de execução (padrão /tmp/integracaob2b-<Modo>) recebe o appsettings.json e o banco erp.db.
# O app das plataformas parte com stubs/appsettings/carga.json: os acessos que as configurações de stubs/appsettings usam.
set -euo pipefail
raiz="$(cd "$(dirname "$0")/.." && pwd)"
modo="${1:?informe o modo, ex.: JaldaZo}"
pasta="${2:-/tmp/integracaob2b-$modo}"
export LANG=pt_BR.UTF-8
mkdir -p "$pasta"
cp "$raiz/stubs/appsettings/$modo.json" "$pasta/appsettings.json"
if grep -q '"TipoBancoDados": *"Firebird"' "$pasta/appsettings.json"; then
  bash "$raiz/stubs/Firebird/iniciar.sh"
fi
dotnet build "$raiz/IntegracaoB2B.sln" -v q -nologo
# Os hosts fixos da consulta de CEP (server.example:88, api-server.example:88) vão ao substituto pelo proxy.
export HTTP_PROXY="${PLATAFORMAS_URL:-http://127.0.0.1:5080}" NO_PROXY="127.0.0.1,localhost"
dotnet "$raiz/stubs/Plataformas/bin/Debug/net10.0/Plataformas.dll" --urls "${PLATAFORMAS_URL:-http://127.0.0.1:5080}" \
  --carga "$raiz/stubs/appsettings/carga.json" &
# O app das plataformas para junto com a API (Ctrl-C chega só à API: um job em segundo plano ignora o SIGINT).
trap "kill $! 2>/dev/null" EXIT
cd "$pasta"
dotnet "$raiz/IntegracaoB2B.Api/bin/Debug/net10.0/IntegracaoB2B.Api.dll"
