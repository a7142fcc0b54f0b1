% Stands in for MATLAB's string under Octave (which has none), with what the program's scripts
% use: string(text or number), joining with +, assigning text into a string array (S(1) = 'a'),
% disp, and fprintf with a string as the format.
classdef string
    properties
        Text = '';
    end
    methods
        function s = string(x)
            if nargin > 0
                if ischar(x)
                    s.Text = x;
                else
                    s.Text = num2str(x);
                end
            end
        end
        function c = char(s)
            c = s.Text;
        end
        function r = plus(a, b)
            r = string([char(a) char(b)]);
        end
        function s = subsasgn(s, idx, v)
            if strcmp(idx(1).type, '()') && ~isa(v, 'string')
                v = string(v);
            end
            s = builtin('subsasgn', s, idx, v);
        end
        function disp(s)
            disp(s.Text);
        end
        function varargout = fprintf(varargin)
            for i = 1:numel(varargin)
                if isa(varargin{i}, 'string')
                    varargin{i} = char(varargin{i});
                end
            end
            [varargout{1:nargout}] = builtin('fprintf', varargin{:});
        end
    end
end
