"""Image4D for scripts that put this folder on the path and import image4d."""
from rennovia.image import Image4D
