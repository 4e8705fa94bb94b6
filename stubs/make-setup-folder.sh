#!/usr/bin/env bash
# Lays out a setup folder (GR_Setups) as the setup expects it, with the stand-ins of stubs/ for what this machine lacks:
#   DIR/Setup                 the setup, its libraries, programs.txt, msiexec.exe and the Windows Installer automation stand-in
#   DIR/<package folders>     the product MSIs (built by wixl from stubs/WindowsInstaller/Product.wxs) and the redistributable stand-ins
# What is missing is built once into stubs/out (delete it after changing the sources).
# Usage: make-setup-folder.sh DIR
set -euo pipefail
dir=${1:?usage: make-setup-folder.sh DIR}
here=$(cd "$(dirname "$0")" && pwd)
out="$here/out"
timestamp=$(date +%Y-%m-%d_%H-%M)

build() { # project assembly-name version
  [ -f "$out/$2/$2.exe" ] || dotnet build "$here/$1" -c Release -nologo -v q -nodeReuse:false -p:UseSharedCompilation=false -p:AssemblyName="$2" -p:Version="$3" \
    -p:IntermediateOutputPath="obj/$2/" -o "$out/$2" >&2
}
msi() { # folder file product-name version product-code
  mkdir -p "$dir/$1"
  [ -f "$out/msi/$2" ] || { mkdir -p "$out/msi"; wixl -D ProductCode="$5" -D ProductName="$3" -D ProductVersion="$4" \
    -D CreationTimestamp="$timestamp" -o "$out/msi/$2" "$here/WindowsInstaller/Product.wxs"; }
  cp "$out/msi/$2" "$dir/$1/$2"
}

[ -f "$out/Setup/msiexec.exe" ] || dotnet build "$here/WindowsInstaller" -c Release -nologo -v q -nodeReuse:false -p:UseSharedCompilation=false -o "$out/Setup" >&2
build Redistributables VC_redist.x86 14.40.33810.0
build Redistributables VC_redist.x64 14.40.33810.0
build Redistributables CodeMeterRuntime 8.20.6539.500
build Redistributables dotnet-runtime-8.0.11-win-x64 8.0.11.24521

mkdir -p "$dir/Setup" "$dir/MSVCRedist14" "$dir/WibuKey" "$dir/DotNet80"
cp "$out"/Setup/*.exe "$out"/Setup/*.dll "$out"/Setup/*.config "$out/Setup/programs.txt" "$dir/Setup/"
cp "$out/VC_redist.x86/VC_redist.x86.exe" "$out/VC_redist.x64/VC_redist.x64.exe" "$dir/MSVCRedist14/"
cp "$out/CodeMeterRuntime/CodeMeterRuntime.exe" "$dir/WibuKey/"
cp "$out/dotnet-runtime-8.0.11-win-x64/dotnet-runtime-8.0.11-win-x64.exe" "$dir/DotNet80/"
msi InstallationManager DSInstallationManager.msi "torneTec Installation Manager" 25.2.100 5A3F1B8C-2D4E-4F60-8A1B-3C5D7E9F0A12
msi MatlabIntegration DSMINT_x64.msi "torneTec MATLAB Integration" 25.2.10 0C6E2F7A-91B3-4D58-A2E4-6B7C8D9E0F13
msi NetAccessCollector NetAccessCollector.msi "torneTec Net Access Collector" 3.1.0 7D2B4E6F-8A0C-4E1D-93F5-A6B8C0D2E414
msi Scalexio DSScalexioHWAccess.msi "torneTec SCALEXIO Hardware Access" 25.2.5 9E4C6A8B-0D2F-4A3B-B5C7-D9E1F3A5B715
msi DeploymentToolSet DeploymentToolSet.msi "torneTec Deployment Tool Set" 2.4.0 2F8A0C2E-4B6D-4F7A-8C9E-0B1D3F5A7C16
echo "$dir"
