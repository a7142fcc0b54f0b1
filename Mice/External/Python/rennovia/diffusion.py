"""The helpers of the bundled md-dmri plugins: XPS tables (one row per volume), tensors written
[xx, yy, zz, √2xy, √2xz, √2yz] as md-dmri's bt, and dtd models [n, then D∥, D⊥, θ, φ, w of each of
n axisymmetric tensors]."""
import numpy as np

BT = ['bt_x', 'bt_y', 'bt_z', 'bt_xy', 'bt_xz', 'bt_yz']
MANDEL = np.array([1, 1, 1, 2 ** 0.5, 2 ** 0.5, 2 ** 0.5])


def read_xps(table):
    """The numeric columns of an XPS table, one value per volume (the program may leave trailing
    empty cells out of a row)."""
    rows = [row + [''] * (len(table[0]) - len(row)) for row in table[1:]]
    return {name: np.array(column, float) for name, column in zip(table[0], zip(*rows))
            if all(isinstance(c, (int, float)) for c in column)}


def xps_table(xps):
    """The table of columns by name: the names, then a row of floats per volume."""
    return [list(xps)] + np.column_stack(list(xps.values())).astype(float).tolist()


def tensors(rows):
    """The 3x3 tensors of rows [xx, yy, zz, √2xy, √2xz, √2yz] (the last axis)."""
    return (rows / MANDEL)[..., [0, 3, 4, 3, 1, 5, 4, 5, 2]].reshape(rows.shape[:-1] + (3, 3))


def b_tensors(xps):
    """The 3x3 b-tensors of an XPS, one per volume."""
    return tensors(np.column_stack([xps[name] for name in BT]))


def dtd_bins(model, edges, measure):
    """Bins the tensors of a dtd model by measure(D∥, D⊥, D_iso) between edges (text separated by
    commas; bin k holds the tensors from edge k - 1, included, to edge k): in each bin, one frame
    each, the signal fraction (the weights w in the bin over all weights) and the mean
    D_iso = (D∥ + 2D⊥)/3 (0 for an empty bin)."""
    par, perp, w = (np.asarray(model[..., j::5], float) for j in (1, 2, 5))
    edges = np.array(edges.replace(',', ' ').split(), float)
    with np.errstate(divide='ignore', invalid='ignore'):
        iso = (par + 2 * perp) / 3
        index = np.digitize(measure(par, perp, iso), edges)
        weight = np.stack([np.where(index == k, w, 0) for k in range(len(edges) + 1)], -1)
        return (np.nan_to_num(weight.sum(-2) / w.sum(-1, keepdims=True)),
                np.nan_to_num((weight * iso[..., None]).sum(-2) / weight.sum(-2)))
