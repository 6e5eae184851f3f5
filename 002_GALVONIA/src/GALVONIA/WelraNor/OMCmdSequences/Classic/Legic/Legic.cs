/*
 * Legic CRC choices (none, 8-bit, 16-bit) and segment kinds, where ANY is 0 and DATA is 64.
 */
using GALVONIA.WelraNor.ProtocolLayer;
using GALVONIA.WelraNor.Serialization;
using GALVONIA.WelraNor.Utils;

namespace GALVONIA.WelraNor.OMCmdSequences.Classic.Legic {
  internal enum LegicCRC { 
                    NONE        = 0,
                    CRC_8_BIT   = 1, 
                    CRC_16_BIT  = 2
  };
  
  internal enum LegicSegment { ANY  = 0, DATA = 64 };

}
