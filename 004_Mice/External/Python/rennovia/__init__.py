"""The helper module of the program's Python plugins: image.Image4D, and in utils the files the
program exchanges with a plugin."""
from . import image, utils
