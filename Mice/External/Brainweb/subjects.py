"""Writes the two BrainWeb subjects that MRI Emulator and Brainweb MR read, as a synthetic head.

The BrainWeb data set can't be had here. In its place each subject is a head of nested ellipsoidal
shells (skin, fat, connective tissue, muscle, skull with marrow between its tables, dura, CSF,
grey matter, white matter) with ventricles and a vessel, every edge soft. The files are what
BrainWebReader reads: <folder>/<Subject>/<subject>_<tissue>_v.rawb.gz, each a gzip of
362 x 434 x 362 signed bytes (the fuzzy membership 0..255 less 128), x fastest, then y from the
last row to the first, then z.
Use: /usr/bin/python3 subjects.py FOLDER
"""
import gzip
import os
import sys

import numpy as np

NX, NY, NZ = 362, 434, 362
TISSUES = ["bck", "csf", "dura", "fat", "fat2", "gm", "marrow", "muscles_skin", "muscles", "skull", "vessels", "wm"]
# Shells from the outside in: the tissue and the inner edge of its shell, as a fraction of the head's radius.
SHELLS = [("bck", 1.0), ("muscles_skin", 0.97), ("fat", 0.945), ("fat2", 0.93), ("muscles", 0.9), ("skull", 0.875),
          ("marrow", 0.845), ("skull", 0.82), ("dura", 0.8), ("csf", 0.76), ("gm", 0.63), ("wm", -1.0)]
# Semi-axes (x, y, z) in voxels of the head and of the ventricles.
SUBJECTS = {"Subject04": ((150, 190, 160), (16, 55, 22)), "Subject05": ((144, 196, 154), (20, 60, 18))}
EDGE = 1.5  # half the width of a soft edge, in voxels


def ramp(distance):
    """0 outside, 1 inside, rising linearly over the soft edge around distance 0 (in voxels)."""
    return np.clip(distance / (2 * EDGE) + 0.5, 0, 1)


def write(folder, subject, head, ventricles):
    os.makedirs(os.path.join(folder, subject), exist_ok=True)
    names = {t: os.path.join(folder, subject, "%s_%s_v.rawb.gz" % (subject.lower(), t)) for t in TISSUES}
    files = {t: gzip.open(names[t] + ".part", "wb", compresslevel=1) for t in TISSUES}
    y, x = np.mgrid[0:NY, 0:NX].astype(np.float64)
    x -= NX / 2
    y -= NY / 2
    scale = min(head)
    for z in range(NZ):
        dz = z - NZ / 2
        # The head's radius as a fraction, and the same in voxels along its shortest axis.
        s = np.sqrt((x / head[0]) ** 2 + (y / head[1]) ** 2 + (dz / head[2]) ** 2)
        part = {t: np.zeros((NY, NX)) for t in TISSUES}
        beyond_outer = 0.0
        for tissue, inner in SHELLS:
            # A shell holds what lies beyond its inner edge and not beyond its outer edge.
            beyond_inner = ramp((s - inner) * scale) if inner >= 0 else 1.0
            part[tissue] += beyond_inner - beyond_outer
            beyond_outer = beyond_inner
        # The ventricles and a vessel along y above them take their share from every tissue.
        v = np.sqrt((x / ventricles[0]) ** 2 + ((y - 10) / ventricles[1]) ** 2 + ((dz - 15) / ventricles[2]) ** 2)
        for tissue, share in (("csf", ramp((1 - v) * min(ventricles))),
                              ("vessels", ramp(5 - np.hypot(x, dz - 0.7 * head[2])) * ramp((0.76 - s) * scale))):
            for t in TISSUES:
                part[t] *= 1 - share
            part[tissue] += share
        for t in TISSUES:
            # Rows go out from the last to the first; each byte is the membership less 128.
            files[t].write((np.rint(part[t][::-1] * 255).astype(np.int16) - 128).astype(np.int8).tobytes())
    for t in TISSUES:
        files[t].close()
        os.replace(names[t] + ".part", names[t])


if __name__ == "__main__":
    for subject, (head, ventricles) in SUBJECTS.items():
        write(sys.argv[1], subject, head, ventricles)
