# main.py, the plugin's entry script.
# Inputs arrive as attributes of 'Inputs' and settings as attributes of 'Settings', named by
# their variable names; assign every output to the matching attribute of 'Outputs'.

