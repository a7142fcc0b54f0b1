/*
 * Exposes a fixed two-string skin description through one read-only property.
 */
namespace DevExpress.UserSkins {
    public class MICEToolkitSkin {
	public MICEToolkitSkin() {
		
	}
	public string[] SkinInfo1 {
		get {
			// Built anew on every get, so edits by callers never persist.
			string[] arr1 =
			{
				"MICE Toolkit Dark",
				"mice toolkit dark."
			};
			return arr1;
		}
	}
    }
}
