% Stands in for MATLAB's fopen under Octave, taking a file name with Windows separators too.
function varargout = fopen(varargin)
if ischar(varargin{1})
    varargin{1} = strrep(varargin{1}, '\', '/');
end
[varargout{1:max(nargout, 1)}] = builtin('fopen', varargin{:});
