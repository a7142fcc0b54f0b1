classdef Image4D
    % An image of up to four dimensions (x, y, z, t) with the geometry the program's MHD files carry.
    %
    % Matrix holds the voxels, indexed (x, y, z, t): single for images, logical for masks, complex
    % double for complex images, and double with the three vector components along a fifth
    % dimension for vector images. Image4D is a value class: B = A copies the image.
    %
    % I = Image4D.ImportMHD(file) reads an MHD file, ExportNamedMHD(I, file, compressed) writes one.

    properties
        Matrix = zeros(0, 0, 0, 'single');
        VoxelSize = [1; 1; 1];      % mm, x y z
        Position = [0; 0; 0];       % mm, the first voxel's centre
        Orientation = eye(3);       % the x, y and z axes' directions as columns
        TimeStamp = 0;              % s, one per volume
        Name = '';
    end

    methods
        function obj = Image4D(matrix)
            % Image4D(matrix) holds the voxels of matrix on a grid of 1 mm voxels at the origin,
            % its volumes 1 s apart.
            if nargin > 0
                obj.Matrix = matrix;
                obj.TimeStamp = (0:size(matrix, 4) - 1)';
            end
        end

        function obj = Clone(obj)
            % A copy of the image (or of an array of images): Image4D being a value class, the
            % returned value is already independent of obj.
        end

        function ExportNamedMHD(obj, file, compressed)
            % Writes the image as file (an .mhd header) and its voxels beside it as <name>.raw,
            % gzipped to <name>.raw.gz when compressed is true.
            file = strrep(file, '\', '/');
            [folder, name] = fileparts(file);
            M = obj.Matrix;
            dims = [size(M, 1) size(M, 2) size(M, 3) size(M, 4)];
            if islogical(M)
                type = 'MET_UCHAR'; channels = 1; data = uint8(M); precision = 'uint8';
            elseif ~isreal(M)
                type = 'MET_DOUBLE'; channels = 2; data = [real(M(:))'; imag(M(:))']; precision = 'double';
            elseif size(M, 5) == 3
                type = 'MET_DOUBLE'; channels = 3; data = permute(double(M), [5 1 2 3 4]); precision = 'double';
            else
                type = 'MET_FLOAT'; channels = 1; data = single(M); precision = 'single';
            end
            % One volume is written as 3-D; more as 4-D, the time axis the identity in the
            % transform and its frame times listed in FrameOffset.
            if dims(4) > 1
                n = 4;
                transform = blkdiag(obj.Orientation, 1);
                spacing = [obj.VoxelSize(:); obj.TimeStamp(2) - obj.TimeStamp(1)];
                offset = [obj.Position(:); 0];
            else
                n = 3;
                transform = obj.Orientation;
                spacing = obj.VoxelSize(:);
                offset = obj.Position(:);
                dims = dims(1:3);
            end
            raw = [name '.raw'];
            fid = fopen(fullfile(folder, raw), 'w', 'ieee-le');
            fwrite(fid, data, precision);
            fclose(fid);
            if compressed
                gzip(fullfile(folder, raw));
                delete(fullfile(folder, raw));
                raw = [raw '.gz'];
            end
            fid = fopen(file, 'w');
            fprintf(fid, 'ObjectType = Image\n');
            fprintf(fid, 'NDims = %d\n', n);
            fprintf(fid, 'BinaryData = True\n');
            fprintf(fid, 'BinaryDataByteOrderMSB = False\n');
            fprintf(fid, 'CompressedData = %s\n', Image4D.TrueFalse(compressed));
            fprintf(fid, 'TransformMatrix =%s\n', sprintf(' %.17g', transform));
            fprintf(fid, 'Offset =%s\n', sprintf(' %.17g', offset));
            fprintf(fid, 'ElementSpacing =%s\n', sprintf(' %.17g', spacing));
            fprintf(fid, 'DimSize =%s\n', sprintf(' %d', dims));
            if n == 4
                fprintf(fid, 'FrameOffset =%s\n', sprintf(' %.17g', obj.TimeStamp));
            end
            fprintf(fid, 'ElementType = %s\n', type);
            fprintf(fid, 'ElementNumberOfChannels = %d\n', channels);
            fprintf(fid, 'ImageName = %s\n', obj.Name);
            fprintf(fid, 'ElementDataFile = %s\n', raw);
            fclose(fid);
        end
    end

    methods (Static)
        function obj = ImportMHD(file)
            % Reads an MHD header and the data file it names beside it.
            file = strrep(file, '\', '/');
            header = struct();
            fid = fopen(file, 'r');
            if fid < 0
                error('Image4D:ImportMHD', 'Could not open %s', file);
            end
            entry = fgetl(fid);
            while ischar(entry)
                [key, value] = strtok(entry, '=');
                if ~isempty(value)
                    header.(strtrim(key)) = strtrim(value(2:end));
                end
                entry = fgetl(fid);
            end
            fclose(fid);

            n = sscanf(header.NDims, '%d');
            dims = [sscanf(header.DimSize, '%d')' 1 1 1];
            dims = dims(1:4);
            channels = 1;
            if isfield(header, 'ElementNumberOfChannels')
                channels = sscanf(header.ElementNumberOfChannels, '%d');
            end
            types = struct('MET_FLOAT', 'single', 'MET_DOUBLE', 'double', 'MET_UCHAR', 'uint8', 'MET_CHAR', 'int8', ...
                'MET_SHORT', 'int16', 'MET_USHORT', 'uint16', 'MET_INT', 'int32', 'MET_UINT', 'uint32');
            precision = types.(header.ElementType);
            byteOrder = 'ieee-le';
            if isfield(header, 'BinaryDataByteOrderMSB') && strcmpi(header.BinaryDataByteOrderMSB, 'True')
                byteOrder = 'ieee-be';
            end

            dataFile = fullfile(fileparts(file), header.ElementDataFile);
            if isfield(header, 'CompressedData') && strcmpi(header.CompressedData, 'True')
                dataFile = gunzip(dataFile, tempname);
                dataFile = dataFile{1};
            end
            fid = fopen(dataFile, 'r', byteOrder);
            data = fread(fid, channels * prod(dims), ['*' precision]);
            fclose(fid);

            % As the program reads them: one unsigned-byte channel is a mask, two channels a
            % complex image, three a vector image, anything else an image of singles.
            if channels == 2
                data = double(reshape(data, 2, []));
                M = reshape(complex(data(1, :), data(2, :)), dims);
            elseif channels == 3
                M = permute(reshape(double(data), [3 dims]), [2 3 4 5 1]);
            elseif strcmp(precision, 'uint8')
                M = reshape(data > 0, dims);
            else
                M = reshape(single(data), dims);
            end
            obj = Image4D(M);

            t = eye(max(n, 3));
            t(1:n, 1:n) = reshape(sscanf(header.TransformMatrix, '%f'), n, n);
            obj.Orientation = t(1:3, 1:3);
            obj.Position = Image4D.Three(sscanf(header.Offset, '%f'), 0);
            spacing = sscanf(header.ElementSpacing, '%f');
            obj.VoxelSize = Image4D.Three(spacing, 1);
            if isfield(header, 'FrameOffset')
                obj.TimeStamp = sscanf(header.FrameOffset, '%f');
            elseif numel(spacing) > 3
                obj.TimeStamp = (0:dims(4) - 1)' * spacing(4);
            end
            if isfield(header, 'ImageName')
                obj.Name = header.ImageName;
            end
        end
    end

    methods (Static, Access = private)
        function v = Three(v, fill)
            % The first three values of v as a column, fill standing in for missing ones.
            v = [v(:); fill; fill];
            v = v(1:3);
        end

        function s = TrueFalse(b)
            if b
                s = 'True';
            else
                s = 'False';
            end
        end
    end
end
