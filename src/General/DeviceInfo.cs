/*
 * Works out a device's model name and video head count from its type, firmware version and variant
 * text. It can also rename the model for an OEM partner. Both constructors store their inputs and
 * then run SetModel, and the four-argument constructor then passes the result through MapOemModel.
 * Results are fixed at construction and exposed read-only. When no branch matches, the field
 * defaults stay: model HDDXP with zero heads.
 */
using AIMAPI.Classes.Data;

namespace AIMAPI.Classes.General
{
    public class DeviceInfo
    {
        private DeviceType _type = DeviceType.RX;
        private string _version = "";
        private string _variant = "";
        /// <summary>
        /// This default survives only when SetModel assigns nothing, for example for an
        /// unrecognised version. Heads then stay 0, unlike the explicit HDDXP fallbacks inside
        /// SetModel, which set 1.
        /// </summary>
        private string _model = "HDDXP";
        private int _videoHeads = 0;

        /// <summary>
        /// Without an OEM no renaming happens, so Model is exactly what SetModel picked.
        /// </summary>
        public DeviceInfo(DeviceType type, string version, string variant)
        {
            _type = type;
            _version = version;
            _variant = variant;
            SetModel();
        }

        public DeviceInfo(DeviceType type, string version, string variant, OEM oem)
        {
            _type = type;
            _version = version;
            _variant = variant;
            SetModel();

            // Renaming must follow SetModel, because MapOemModel matches on the base model names
            // that SetModel assigns.
            _model = MapOemModel(_model, oem);
        }

        public DeviceType Type
        {
            get { return _type; }
        }

        public string Version
        {
            get { return _version; }
        }

        public string Variant
        {
            get { return _variant; }
        }

        public string Model
        {
            get { return _model; }
        }

        public int VideoHeads
        {
            get { return _videoHeads; }
        }

        /// <summary>
        /// Version checks are separate if statements, not else-if, so if two lookup values were
        /// equal, a later block would overwrite an earlier one. The version is compared
        /// case-sensitively. The variant is lowered first, so it can only match lookups that
        /// contain no upper-case letters. Within a version block the device type picks the branch.
        /// </summary>
        private void SetModel()
        {
            // Only a transmitter is handled for this version; a receiver keeps the defaults, HDDXP
            // with zero heads.
            if (_version == ViewSet.ReplacePlugin(7169))
            {
                if (_type == DeviceType.TX)
                {
                    _model = ViewSet.ReplacePlugin(8796);
                    _videoHeads = 2;
                }
            }

            // An empty version is treated the same as this lookup value. The receiver model here
            // is the literal KVX-DP, which MapOemModel also matches literally.
            if (_version == "" || _version == ViewSet.ReplacePlugin(2693))
            {
                if (_type == DeviceType.TX)
                {
                    _model = ViewSet.ReplacePlugin(8813);
                    _videoHeads = 1;
                }
                if (_type == DeviceType.RX)
                {
                    _model = "KVX-DP";
                    _videoHeads = 1;
                }
            }

            if (_version == ViewSet.ReplacePlugin(7172))
            {
                if (_type == DeviceType.TX)
                {
                    // ToLower throws on a null variant. An empty variant selects the first branch
                    // below.
                    var variant = _variant.ToLower();
                    if (variant == "")
                    {
                        _model = ViewSet.ReplacePlugin(8872);
                        _videoHeads = 2;
                    }
                    else if (variant == ViewSet.ReplacePlugin(8851))
                    {
                        _model = ViewSet.ReplacePlugin(8891);
                        _videoHeads = 2;
                    }
                    else if (variant == ViewSet.ReplacePlugin(8854))
                    {
                        _model = ViewSet.ReplacePlugin(8910);
                        _videoHeads = 1;
                    }
                    else if (variant == ViewSet.ReplacePlugin(8857))
                    {
                        _model = ViewSet.ReplacePlugin(8941);
                        _videoHeads = 1;
                    }
                    else if (variant == ViewSet.ReplacePlugin(8860))
                    {
                        _model = ViewSet.ReplacePlugin(8966);
                        _videoHeads = 1;
                    }
                    else if (variant == ViewSet.ReplacePlugin(8863))
                    {
                        _model = ViewSet.ReplacePlugin(8991);
                        _videoHeads = 1;
                    }
                    else if (variant == ViewSet.ReplacePlugin(8866))
                    {
                        _model = ViewSet.ReplacePlugin(9018);
                        _videoHeads = 1;
                    }
                    else if (variant == ViewSet.ReplacePlugin(313))
                    {
                        _model = ViewSet.ReplacePlugin(9041);
                        _videoHeads = 1;
                    }
                    else if (variant == ViewSet.ReplacePlugin(8869))
                    {
                        _model = ViewSet.ReplacePlugin(9060);
                        _videoHeads = 2;
                    }
                    else if (variant == ViewSet.ReplacePlugin(310))
                    {
                        _model = ViewSet.ReplacePlugin(9079);
                        _videoHeads = 2;
                    }
                    else
                    {
                        _model = "HDDXP";
                        _videoHeads = 1;
                    }
                }

                if (_type == DeviceType.RX)
                {
                    var variant = _variant.ToLower();
                    if (variant == "")
                    {
                        _model = ViewSet.ReplacePlugin(9113);
                        _videoHeads = 2;
                    }
                    else if (variant == ViewSet.ReplacePlugin(313))
                    {
                        _model = ViewSet.ReplacePlugin(9132);
                        _videoHeads = 1;
                    }
                    else if (variant == ViewSet.ReplacePlugin(8869))
                    {
                        _model = ViewSet.ReplacePlugin(9151);
                        _videoHeads = 2;
                    }
                    else
                    {
                        _model = "HDDXP";
                        _videoHeads = 1;
                    }
                }
            }

            // This version has no branch for an empty variant, so an empty variant lands in the
            // HDDXP fallback with one head. Matching variants give the same model for transmitter
            // and receiver.
            if (_version == ViewSet.ReplacePlugin(201))
            {
                if (_type == DeviceType.TX)
                {
                    var variant = _variant.ToLower();
                    if (variant == ViewSet.ReplacePlugin(9170))
                    {
                        _model = ViewSet.ReplacePlugin(9173);
                        _videoHeads = 2;
                    }
                    else if (variant == ViewSet.ReplacePlugin(8851))
                    {
                        _model = ViewSet.ReplacePlugin(9192);
                        _videoHeads = 2;
                    }
                    else if (variant == ViewSet.ReplacePlugin(8863))
                    {
                        _model = ViewSet.ReplacePlugin(9211);
                        _videoHeads = 1;
                    }
                    else if (variant == ViewSet.ReplacePlugin(313))
                    {
                        _model = ViewSet.ReplacePlugin(9230);
                        _videoHeads = 1;
                    }
                    else
                    {
                        _model = "HDDXP";
                        _videoHeads = 1;
                    }
                }

                if (_type == DeviceType.RX)
                {
                    var variant = _variant.ToLower();
                    if (variant == ViewSet.ReplacePlugin(9170))
                    {
                        _model = ViewSet.ReplacePlugin(9173);
                        _videoHeads = 2;
                    }
                    else if (variant == ViewSet.ReplacePlugin(313))
                    {
                        _model = ViewSet.ReplacePlugin(9230);
                        _videoHeads = 1;
                    }
                    else
                    {
                        _model = "HDDXP";
                        _videoHeads = 1;
                    }
                }
            }

            // The variant is not consulted for this version; every variant gets the same two-head
            // model.
            if (_version == ViewSet.ReplacePlugin(1214))
            {
                if (_type == DeviceType.TX)
                {
                    _model = ViewSet.ReplacePlugin(9249);
                    _videoHeads = 2;
                }

                if (_type == DeviceType.RX)
                {
                    _model = ViewSet.ReplacePlugin(9268);
                    _videoHeads = 2;
                }
            }

            // Only a receiver is handled here; a transmitter with this version keeps the defaults,
            // HDDXP and zero heads.
            if (_version == ViewSet.ReplacePlugin(9287))
            {
                if (_type == DeviceType.RX)
                {
                    _model = ViewSet.ReplacePlugin(9290);
                    _videoHeads = 2;
                }
            }
        }

        /// <summary>
        /// The checks are independent ifs run in sequence, so if a replacement equals a source name
        /// checked later, it is renamed again; order matters. Any OEM other than the two handled,
        /// or a model with no entry, is returned unchanged. For example, under Altaria the literal
        /// KVX-DP is replaced with the lookup value 9309.
        /// </summary>
        private static string MapOemModel(string model, OEM oem)
        {
            if (oem == OEM.Altaria)
            {
                if (model == "KVX-DP")
                    model = ViewSet.ReplacePlugin(9309);
                if (model == ViewSet.ReplacePlugin(8813))
                    model = ViewSet.ReplacePlugin(9309);
                if (model == ViewSet.ReplacePlugin(9132))
                    model = ViewSet.ReplacePlugin(9316);
                if (model == ViewSet.ReplacePlugin(9041))
                    model = ViewSet.ReplacePlugin(9333);
                if (model == ViewSet.ReplacePlugin(9113))
                    model = ViewSet.ReplacePlugin(9350);
                if (model == ViewSet.ReplacePlugin(8872))
                    model = ViewSet.ReplacePlugin(9309);
                if (model == ViewSet.ReplacePlugin(8891))
                    model = ViewSet.ReplacePlugin(9367);
                if (model == ViewSet.ReplacePlugin(9151))
                    model = ViewSet.ReplacePlugin(9384);
                if (model == ViewSet.ReplacePlugin(9060))
                    model = ViewSet.ReplacePlugin(9401);
                if (model == ViewSet.ReplacePlugin(9079))
                    model = ViewSet.ReplacePlugin(9418);
                if (model == ViewSet.ReplacePlugin(8910))
                    model = ViewSet.ReplacePlugin(9435);
                if (model == ViewSet.ReplacePlugin(8941))
                    model = ViewSet.ReplacePlugin(9468);
                if (model == ViewSet.ReplacePlugin(9493))
                    model = ViewSet.ReplacePlugin(9510);
                if (model == ViewSet.ReplacePlugin(9290))
                    model = ViewSet.ReplacePlugin(9527);
                if (model == ViewSet.ReplacePlugin(9268))
                    model = ViewSet.ReplacePlugin(9544);
                if (model == ViewSet.ReplacePlugin(9249))
                    model = ViewSet.ReplacePlugin(9561);
            }
            // This list has fewer entries than the Altaria block. Models from the last two version
            // blocks of SetModel pass through unchanged here.
            if (oem == OEM.Blackbox)
            {
                if (model == "KVX-DP")
                    model = ViewSet.ReplacePlugin(9578);
                if (model == ViewSet.ReplacePlugin(8813))
                    model = ViewSet.ReplacePlugin(9599);
                if (model == ViewSet.ReplacePlugin(9132))
                    model = ViewSet.ReplacePlugin(9620);
                if (model == ViewSet.ReplacePlugin(9041))
                    model = ViewSet.ReplacePlugin(9647);
                if (model == ViewSet.ReplacePlugin(9113))
                    model = ViewSet.ReplacePlugin(9674);
                if (model == ViewSet.ReplacePlugin(8872))
                    model = ViewSet.ReplacePlugin(9309);
                if (model == ViewSet.ReplacePlugin(8891))
                    model = ViewSet.ReplacePlugin(9695);
                if (model == ViewSet.ReplacePlugin(9151))
                    model = ViewSet.ReplacePlugin(9716);
                if (model == ViewSet.ReplacePlugin(9060))
                    model = ViewSet.ReplacePlugin(9737);
                if (model == ViewSet.ReplacePlugin(9079))
                    model = ViewSet.ReplacePlugin(9758);
                if (model == ViewSet.ReplacePlugin(8910))
                    model = ViewSet.ReplacePlugin(9779);
                if (model == ViewSet.ReplacePlugin(8941))
                    model = ViewSet.ReplacePlugin(9810);
                if (model == ViewSet.ReplacePlugin(9493))
                    model = ViewSet.ReplacePlugin(9831);
            }
            return model;
        }

        /// <summary>
        /// Returns the final model name, after any OEM renaming, so a DeviceInfo can be shown
        /// directly as text.
        /// </summary>
        public override string ToString()
        {
            return _model;
        }
    }
}
