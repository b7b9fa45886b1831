#!/bin/bash
# Regenerates the WPF stand-ins from the built program (run after the program's WPF references change).
set -euo pipefail
cd "$(dirname "$0")"
ref="${NUGET_PACKAGES:-$HOME/.nuget/packages}/microsoft.netframework.referenceassemblies.net48/1.0.3/build/.NETFramework/v4.8"
dotnet run --project Generator -- ../../WelriRa/bin/Debug/net48/WelriRa.exe "$ref" /usr/lib/mono/4.5 . PresentationCore PresentationFramework WindowsFormsIntegration
