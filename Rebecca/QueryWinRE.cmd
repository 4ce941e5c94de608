@echo off
rem Tells RecoveryPartitionManager.ExistsPartWinRE whether Windows RE is enabled: exit code 0 when
rem it is, 1 when not. "reagentc /info" shows a location (\\?\GLOBALROOT\device\...) only for an
rem enabled Windows RE; the location is looked for rather than the status, whose text is translated.
rem A 32-bit caller reaches the 64-bit reagentc through Sysnative.
setlocal
set REAGENTC=%SystemRoot%\System32\reagentc.exe
if exist %SystemRoot%\Sysnative\reagentc.exe set REAGENTC=%SystemRoot%\Sysnative\reagentc.exe
"%REAGENTC%" /info | findstr /i "GLOBALROOT" >nul
if errorlevel 1 exit /b 1
exit /b 0
