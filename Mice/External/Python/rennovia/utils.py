"""The files the program exchanges with a plugin: images as MetaImage (.mhd header and .raw
voxels, x fastest, as the program's MHD reader and writer have them) and tables as text with ';'
between the cells and the column names on the first line."""
import os

import numpy as np

from .image import Image4D

# Voxel file types by header ElementType, little-endian as the header says.
ELEMENT_TYPES = {'MET_FLOAT': '<f4', 'MET_DOUBLE': '<f8', 'MET_UCHAR': 'u1'}


def read_mhd(filename):
    header = {}
    with open(filename) as f:
        for line in f:
            key, _, value = line.partition('=')
            if key.strip():
                header[key.strip().lower()] = value.strip()
    ndims = int(header['ndims'])
    size = ([int(v) for v in header['dimsize'].split()] + [1, 1])[:4]
    spacing = [float(v) for v in header.get('elementspacing', '1 1 1').split()]
    position = [float(v) for v in header.get('offset', '0 0 0').split()][:3]
    matrix = np.array(header.get('transformmatrix', '1 0 0 0 1 0 0 0 1').split(), float)
    orientation = matrix.reshape(ndims, ndims, order='F')[:3, :3]
    if 'frameoffset' in header:
        times = [float(v) for v in header['frameoffset'].split()][:size[3]]
    else:
        times = np.arange(size[3]) * (spacing[3] if len(spacing) > 3 else 1.0)
    channels = int(header.get('elementnumberofchannels', '1'))
    element = header['elementtype'].upper()
    value_type = {2: 'complex', 3: 'vector'}.get(channels, 'bool' if element == 'MET_UCHAR' else 'float')

    raw = np.fromfile(os.path.join(os.path.dirname(filename), header['elementdatafile']), ELEMENT_TYPES[element])
    if value_type == 'complex':
        data = raw.view('<c16').reshape(size, order='F')
    elif value_type == 'vector':
        data = np.moveaxis(raw.reshape([3] + size, order='F'), 0, -1)
    else:
        data = raw.reshape(size, order='F')
    image = Image4D(size, header.get('imagename', ''), value_type, spacing[:3], position, orientation, times)
    image[...] = data
    return image


def write_mhd(filename, image):
    data = np.asarray(image)
    vector = data.ndim == 5
    size = list(data.shape[:4]) if vector else list(data.shape) + [1] * (4 - data.ndim)
    times = getattr(image, 'time_offset', None)
    if times is None or len(times) != size[3]:
        times = np.arange(size[3], dtype=float)
    four = size[3] > 1
    matrix = np.eye(4)
    matrix[:3, :3] = getattr(image, 'orientation', np.eye(3))
    if data.dtype == np.bool_:
        element, channels, voxels = 'MET_UCHAR', 1, data.astype('u1')
    elif np.iscomplexobj(data):
        element, channels, voxels = 'MET_DOUBLE', 2, data.astype('<c16')
    elif vector:
        element, channels, voxels = 'MET_DOUBLE', 3, np.moveaxis(data.astype('<f8'), -1, 0)
    else:
        element, channels, voxels = 'MET_FLOAT', 1, data.astype('<f4')

    n = 4 if four else 3
    raw = os.path.splitext(filename)[0] + '.raw'
    values = lambda v: ' '.join(repr(float(x)) for x in v)
    lines = ['ObjectType = Image', 'NDims = %d' % n, 'BinaryData = True', 'BinaryDataByteOrderMSB = False',
             'CompressedData = False',
             'TransformMatrix = ' + values(matrix[:n, :n].flatten(order='F')),
             'Offset = ' + values(list(getattr(image, 'position', np.zeros(3))) + [0] * (n - 3)),
             'ElementSpacing = ' + values(list(getattr(image, 'voxel_size', np.ones(3))) + list(times[1:2]) * (n - 3)),
             'DimSize = ' + ' '.join(str(s) for s in size[:n])]
    if four:
        lines.append('FrameOffset = ' + values(times))
    lines += ['ElementType = ' + element, 'ElementNumberOfChannels = %d' % channels,
              'ImageName = ' + str(getattr(image, 'name', 'Image')), 'ElementDataFile = ' + os.path.basename(raw)]
    with open(filename, 'w') as f:
        f.write('\n'.join(lines) + '\n')
    voxels.ravel(order='F').tofile(raw)


def _cell(text):
    for kind in (int, float):
        try:
            return kind(text)
        except ValueError:
            pass
    return text


def read_csv(filename):
    """A list of rows: the column names, then the rows, whose numbers are ints or floats."""
    with open(filename) as f:
        lines = [line.rstrip('\r\n').split(';') for line in f]
    return lines[:1] + [[_cell(c) for c in row] for row in lines[1:]]


def write_csv(table, filename):
    """Writes rows (the column names first), e.g. a list of lists or a 2D array."""
    with open(filename, 'w') as f:
        f.write(''.join(';'.join(str(c) for c in row) + '\n' for row in table))
