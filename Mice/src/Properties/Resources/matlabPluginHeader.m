% main.m, the plugin's entry script.
% Inputs arrive as fields of the struct 'inputs' and settings as fields of 'settings', named by
% their variable names; put every output into the matching field of 'outputs'.

