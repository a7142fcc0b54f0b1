% Stands in for MATLAB's addpath under Octave, taking folders with Windows separators too.
function varargout = addpath(varargin)
for i = find(cellfun(@ischar, varargin))
    varargin{i} = strrep(varargin{i}, '\', '/');
end
[varargout{1:nargout}] = builtin('addpath', varargin{:});
