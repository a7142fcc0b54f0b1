# main.py, the script the interpreter runs for a Python plugin, made from this template:
# PythonProcessor puts the job folder and the plugin's own main.py in place of the marker lines.
import os

os.chdir('@JOB_DIR')

from miceplugin import Inputs, Settings, Outputs, write_outputs
import rennovia

##### main.py #####
@USER_SCRIPT
##### main.py #####

write_outputs()
