"""Image4D: the program's 4D images as numpy arrays indexed [x, y, z, t]."""
import numpy as np

# The voxel types of the program's images; a vector image has a last axis of 3.
VALUE_TYPES = {'float': np.float32, 'bool': np.bool_, 'complex': np.complex128, 'vector': np.float64}


class Image4D(np.ndarray):
    """A numpy array with the image's geometry: voxel_size (mm), position (mm, the first
    voxel), orientation (3x3, its columns the x, y and z directions) and time_offset (seconds,
    one per frame). Results of numpy operations keep the geometry of the image they came from."""

    def __new__(cls, size, name='Image', dtype='float', voxel_size=(1.0, 1.0, 1.0),
                position=(0.0, 0.0, 0.0), orientation=None, time_offset=None):
        shape = tuple(int(s) for s in size) + ((3,) if dtype == 'vector' else ())
        image = np.zeros(shape, VALUE_TYPES[dtype], order='F').view(cls)
        image.name = name
        image.voxel_size = np.array(voxel_size, float)
        image.position = np.array(position, float)
        image.orientation = np.eye(3) if orientation is None else np.array(orientation, float)
        frames = shape[3] if len(shape) > 3 else 1
        image.time_offset = np.arange(frames, dtype=float) if time_offset is None else np.array(time_offset, float)
        return image

    @property
    def matrix(self):
        """The voxels as a plain numpy array; writing to it writes the image."""
        return self.view(np.ndarray)

    def clone_empty(self, dtype):
        """A zero image of this size and geometry, of voxel type dtype."""
        return Image4D(self.shape[:4], self.name, dtype, self.voxel_size, self.position, self.orientation,
                       self.time_offset)

    def new_image(self, values, name):
        """A float image holding values [x, y, z, t], of this image's voxel size, position and orientation."""
        image = Image4D(np.shape(values), name, 'float', self.voxel_size, self.position, self.orientation)
        image[...] = values
        return image

    def __array_finalize__(self, obj):
        self.name = getattr(obj, 'name', 'Image')
        self.voxel_size = getattr(obj, 'voxel_size', np.ones(3))
        self.position = getattr(obj, 'position', np.zeros(3))
        self.orientation = getattr(obj, 'orientation', np.eye(3))
        self.time_offset = getattr(obj, 'time_offset', None)
