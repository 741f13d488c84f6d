@echo off
rem Starts GameFirst IV from this folder (the target of the Startup shortcut made by "Start with Windows").
cd /d "%~dp0"
start "" "GameFirst IV.exe"
