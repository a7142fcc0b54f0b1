% Stands in for MATLAB's run under Octave, taking a script's path with Windows separators too: it
% changes to the script's folder, runs the script in the caller's workspace and changes back.
function run(script)
script = strrep(script, '\', '/');
[folder, name, ext] = fileparts(script);
back = pwd;
if ~isempty(folder)
    cd(folder);
end
try
    evalin('caller', sprintf('source(''%s%s'');', name, ext));
catch e
    cd(back);
    rethrow(e);
end
cd(back);
