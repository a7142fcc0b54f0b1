# miceplugin.py, made for each run of a Python plugin from this template: PythonProcessor copies
# the lines and puts generated code in place of each marker line, at the marker's indentation.
import os
import sys

INCLUDE_DIR = '@INCLUDE_DIR'
sys.path.append(INCLUDE_DIR.replace('\\', os.sep))
import rennovia

@INPUTPATHS

@INPUTS

@SETTINGS

@OUTPUTS


def write_outputs():
    # Saves every output where the program reads it, then marks the run as complete.
    @RETURN
