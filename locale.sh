# Sourced by start.sh and run-tests.sh. The program's host is a Chinese Windows PC (culture zh-CN,
# Encoding.Default GBK): Mono runs it under the locale zh_CN.GBK, created here where it is missing.
if ! locale -a 2>/dev/null | grep -qix 'zh_CN\.gbk'; then
  if ! command -v localedef >/dev/null || [ ! -e /usr/share/i18n/locales/zh_CN ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq locales >/dev/null
  fi
  localedef -i zh_CN -f GBK zh_CN.GBK
fi
export LANG=zh_CN.GBK LC_ALL=zh_CN.GBK DOTNET_CLI_UI_LANGUAGE=en
