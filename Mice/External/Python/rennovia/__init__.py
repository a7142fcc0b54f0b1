"""The helper module of the program's Python plugins: image.Image4D, in utils the files the program
exchanges with a plugin, and in diffusion the helpers of the bundled md-dmri plugins."""
from . import diffusion, image, utils
