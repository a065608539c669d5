/*
 * Loads a chemical structure from molfile text (V2000 or V3000 connection tables, plus V2000
 * property lines and SD-style data fields), keeps its header, counts line, atoms and bonds in
 * lists, and can write those sections back out. ReadMolFile reads the header and the counts line,
 * picks the V3000 or V2000 decoder from the counts line version, then closes the reader.
 * CalculateResultData works on the loaded lists: it groups atoms into connected fragments and
 * counts their ring closures. For one chosen fragment it then tallies elements into that
 * fragment's own list of rows built from an embedded element table, and derives a
 * multiple-bond-plus-ring count, a hydrogen count, a formula string and a weight. Results sit in
 * fields exposed through read-only properties and are reset by ReleaseAllMolFileData at the start
 * of each calculation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Collections;

namespace BrimerelValvovia.CommonCore.MolFileReader
{
    /// <summary>
    /// Lets XmlSerializer recognize these four types when it serializes this class.
    /// </summary>
    [XmlInclude(typeof(SymbolTable))]
    [XmlInclude(typeof(CountsLine))]
    [XmlInclude(typeof(Bond))]
    [XmlInclude(typeof(Atom))]
    public class MolFile: IDisposable
    {
        #region MolFile private fields
        /// <summary>
        /// Terminator appended after each stored header line; WriteMolFileHeader later turns each
        /// carriage return into a space and splits on the line feed, so these two characters are
        /// what separate the header back into lines.
        /// </summary>
        private const string RN = "\r\n";
        /// <summary>
        /// Upper bound on element table rows: ReadCompositionIcisFile sizes its list with it and
        /// stops after this many lines even if the text holds more.
        /// </summary>
        private const int base_icisfile_rows = 400;
        /// <summary>
        /// Element table text, one row per CRLF-terminated line; each row is handed unparsed to the
        /// SymbolTable constructor together with its 0-based row index. Row order is the order in
        /// which formula parts are emitted, except that rows ahead of the first counted C row are
        /// moved after C.
        /// </summary>
        private const string FileIcisMaxVersion =
            "H    1.007825037  99.985     -0.5\r\n" +
            "H    2.01410200   0.015      -0.5\r\n" +
            "He   3.016029297   0.000138   0.0\r\n" +
            "He   4.00260325   99.999862   0.0\r\n" +
            "Li   6.0151232     7.5       -0.5\r\n" +
            "Li   7.0160045    92.5       -0.5\r\n" +
            "Be   9.0121825   100.0        0.0\r\n" +
            "B   10.012938     19.9        0.0\r\n" +
            "B   11.0093053    80.1        0.0\r\n" +
            "C   12.0          98.9        1.0\r\n" +
            "C   13.003354839    1.1       1.0\r\n" +
            "C   14.0032420     0.0        1.0\r\n" +
            "N   14.003074008  99.634      0.5\r\n" +
            "N   15.000108978   0.366      0.5\r\n" +
            "O   15.99491464   99.762      0.0\r\n" +
            "O   16.9991306     0.038      0.0\r\n" +
            "O   17.99915939    0.2        0.0\r\n" +
            "F   18.99840325  100.0       -0.5\r\n" +
            "Ne  19.9924391    90.51       0.0\r\n" +
            "Ne  20.9938453     0.27       0.0\r\n" +
            "Ne  21.9913837     9.22       0.0\r\n" +
            "Na  22.9897697   100.0       -0.5\r\n" +
            "Mg  23.985045     78.99       0.0\r\n" +
            "Mg  24.9858392    10.0        0.0\r\n" +
            "Mg  25.9825954    11.01       0.0\r\n" +
            "Al  26.9815413   100.0        0.0\r\n" +
            "Si  27.9769284    92.23       1.0\r\n" +
            "Si  28.9764964     4.67       1.0\r\n" +
            "Si  29.9737717     3.1        1.0\r\n" +
            "P   30.9737634   100.0        0.5\r\n" +
            "P   31.9739090     0.0        0.5\r\n" +
            "S   31.9720718    95.02       0.0\r\n" +
            "S   32.9714591     0.75       0.0\r\n" +
            "S   33.96786774    4.21       0.0\r\n" +
            "S   35.967079      0.02       0.0\r\n" +
            "Cl  34.968852729  75.77      -0.5\r\n" +
            "Cl  36.965902624  24.23      -0.5\r\n" +
            "Ar  35.967545605   0.337      0.0\r\n" +
            "Ar  37.9627322     0.063      0.0\r\n" +
            "Ar  39.9623831    99.6        0.0\r\n" +
            "K   38.9637079    93.2581    -0.5\r\n" +
            "K   39.9639988     0.0117    -0.5\r\n" +
            "K   40.9618254     6.7302    -0.5\r\n" +
            "Ca  39.9625907    96.941      0.0\r\n" +
            "Ca  41.9586218     0.647      0.0\r\n" +
            "Ca  42.9587704     0.135      0.0\r\n" +
            "Ca  43.9554848     2.086      0.0\r\n" +
            "Ca  45.953689      0.004      0.0\r\n" +
            "Ca  47.952532      0.187      0.0\r\n" +
            "Sc  44.9559136   100.0        0.0\r\n" +
            "Ti  45.9526327     8.0        0.0\t\r\n" +
            "Ti  46.9517649     7.3        0.0\r\n" +
            "Ti  47.9479467    73.8        0.0\r\n" +
            "Ti  48.9478705     5.5        0.0\r\n" +
            "Ti  49.9447858     5.4        0.0\r\n" +
            "V   49.9471613     0.25       0.0\r\n" +
            "V   50.9439625    99.75       0.0\r\n" +
            "Cr  49.9460463     4.345      0.0\r\n" +
            "Cr  51.9405097    83.789      0.0\r\n" +
            "Cr  52.940651      9.501      0.0\r\n" +
            "Cr  53.9388822     2.365      0.0\r\n" +
            "Mn  54.9380463   100.0        0.0\r\n" +
            "Fe  53.9396121     5.8        0.0\r\n" +
            "Fe  55.9349393    91.72       0.0\r\n" +
            "Fe  56.9353957     2.2        0.0\r\n" +
            "Fe  57.9332778     0.28       0.0\r\n" +
            "Co  58.9331978   100.0        0.0\r\n" +
            "Ni  57.9353471    68.27       0.0\r\n" +
            "Ni  59.930789     26.1        0.0\r\n" +
            "Ni  60.9310586     1.13       0.0\r\n" +
            "Ni  61.9283464     3.59       0.0\r\n" +
            "Ni  63.927968      0.91       0.0\r\n" +
            "Cu  62.9295992    69.17       0.0\r\n" +
            "Cu  64.9277924    30.83       0.0\r\n" +
            "Zn  63.9291454    48.6        0.0\r\n" +
            "Zn  65.9260352    27.9        0.0\r\n" +
            "Zn  66.9271289     4.1        0.0\r\n" +
            "Zn  67.9248458    18.8        0.0\r\n" +
            "Zn  69.9253249     0.6        0.0\r\n" +
            "Ga  68.9255809    60.1        0.0\r\n" +
            "Ga  70.9247006    39.9        0.0\t\r\n" +
            "Ge  69.9242498    20.5        1.0\r\n" +
            "Ge  71.92208      27.4        1.0\r\n" +
            "Ge  72.9234639     7.8        1.0\r\n" +
            "Ge  73.9211788    36.5        1.0\r\n" +
            "Ge  75.9214027     7.8        1.0\r\n" +
            "As  74.9215955   100.0        0.5\r\n" +
            "Se  73.9224771     0.9        0.0\r\n" +
            "Se  75.9192066     9.0        0.0\r\n" +
            "Se  76.9199077     7.6        0.0\r\n" +
            "Se  77.917304     23.6        0.0\r\n" +
            "Se  79.9165205    49.7        0.0\r\n" +
            "Se  81.916709      9.2        0.0\r\n" +
            "Br  78.9183361    50.69      -0.5\r\n" +
            "Br  80.91629      49.31      -0.5\r\n" +
            "Kr  77.920397      0.35       0.0\r\n" +
            "Kr  79.916375      2.25       0.0\r\n" +
            "Kr  81.913483     11.6        0.0\r\n" +
            "Kr  82.914134     11.5        0.0\r\n" +
            "Kr  83.9115064    57.0        0.0\r\n" +
            "Kr  85.910614     17.3        0.0\r\n" +
            "Rb  84.9117996    72.165     -0.5\r\n" +
            "Rb  86.9091836    27.835     -0.5\r\n" +
            "Sr  83.913428      0.56       0.0\r\n" +
            "Sr  85.9092732     9.86       0.0\r\n" +
            "Sr  86.9088902     7.0        0.0\r\n" +
            "Sr  87.9056249    82.58       0.0\r\n" +
            "Y   88.905856    100.0        0.0\r\n" +
            "Zr  89.904708     51.45       0.0\r\n" +
            "Zr  90.9056442    11.22       0.0\r\n" +
            "Zr  91.9050392    17.15       0.0\r\n" +
            "Zr  93.9063191    17.38       0.0\r\n" +
            "Zr  95.908272      2.8        0.0\r\n" +
            "Nb  92.906378    100.0        0.0\r\n" +
            "Mo  91.906809     14.84       0.0\r\n" +
            "Mo  93.9050862     9.25       0.0\r\n" +
            "Mo  94.9058379    15.92       0.0\r\n" +
            "Mo  95.9046755    16.68       0.0\r\n" +
            "Mo  96.9060179     9.55       0.0\r\n" +
            "Mo  97.905405     24.13       0.0\r\n" +
            "Mo  99.907473      9.63       0.0\r\n" +
            "Tc  96.9064        0.0        0.0\r\n" +
            "Tc  97.9072        0.0        0.0\r\n" +
            "Tc  98.9063        0.0        0.0\r\n" +
            "Ru  95.907596      5.52       0.0\r\n" +
            "Ru  97.905287      1.88       0.0\r\n" +
            "Ru  98.9059371    12.7        0.0\r\n" +
            "Ru  99.9042175    12.6        0.0\r\n" +
            "Ru 100.9055808    17.0        0.0\r\n" +
            "Ru 101.9043475    31.6        0.0\r\n" +
            "Ru 103.905422     18.7        0.0\r\n" +
            "Rh 102.905503    100.0        1.0\r\n" +
            "Pd 101.905609      1.02       0.0\r\n" +
            "Pd 103.904026     11.14       0.0\r\n" +
            "Pd 104.905075     22.33       0.0\r\n" +
            "Pd 105.903475     27.33       0.0\r\n" +
            "Pd 107.903894     26.46       0.0\r\n" +
            "Pd 109.905169     11.72       0.0\r\n" +
            "Ag 106.905095     51.839      0.0\r\n" +
            "Ag 108.904754     48.161      0.0\r\n" +
            "Cd 105.906461      1.25       0.0\r\n" +
            "Cd 107.904186      0.89       0.0\r\n" +
            "Cd 109.903007     12.49       0.0\r\n" +
            "Cd 110.904182     12.8        0.0\r\n" +
            "Cd 111.9027614    24.13       0.0\r\n" +
            "Cd 112.9044013    12.22       0.0\r\n" +
            "Cd 113.9033607    28.73       0.0\r\n" +
            "Cd 115.904758      7.49       0.0\r\n" +
            "In 112.904056      4.3        0.0\r\n" +
            "In 114.903875     95.7        0.0\r\n" +
            "Sn 111.904823      0.97       1.0\t\r\n" +
            "Sn 113.902781      0.65       1.0\r\n" +
            "Sn 114.9033441     0.36       1.0\r\n" +
            "Sn 115.9017435    14.53       1.0\r\n" +
            "Sn 116.9029536     7.68       1.0\r\n" +
            "Sn 117.9016066    24.22       1.0\r\n" +
            "Sn 118.9033102     8.58       1.0\r\n" +
            "Sn 119.902199     32.59       1.0\r\n" +
            "Sn 121.90344       4.63       1.0\r\n" +
            "Sn 123.905271      5.79       1.0\r\n" +
            "Sb 120.9038237    57.3        0.5\r\n" +
            "Sb 122.904222     42.7        0.5\r\n" +
            "Te 119.904021      0.096      0.0\r\n" +
            "Te 121.903055      2.6        0.0\r\n" +
            "Te 122.904278      0.908      0.0\r\n" +
            "Te 123.902825      4.816      0.0\r\n" +
            "Te 124.904435      7.14       0.0\r\n" +
            "Te 125.90331      18.95       0.0\r\n" +
            "Te 127.904464     31.69       0.0\r\n" +
            "Te 129.906229     33.8        0.0\r\n" +
            "I  124.904578      0.0       -0.5\r\n" +
            "I  126.904477    100.0       -0.5\r\n" +
            "Xe 163.06332     100.0        0.0\r\n" +
            "Xe 164.06332       0.0        0.0\r\n" +
            "Xe 165.06332       0.0        0.0\t\r\n" +
            "Xe 166.06332       0.0        0.0\r\n" +
            "Xe 167.06332       0.0        0.0\r\n" +
            "Xe 168.06332       0.0        0.0\r\n" +
            "Xe 169.06332       0.0        0.0\r\n" +
            "Cs 71.03712      100.0       -0.5\r\n" +
            "Ba 103.00919     100.0        0.0\r\n" +
            "Ba 104.905042      0.0        0.0\r\n" +
            "Ba 105.90449       0.0        0.0\r\n" +
            "Ba 106.905668      0.0        0.0\r\n" +
            "Ba 107.904556      0.0        0.0\r\n" +
            "Ba 108.905816      0.0        0.0\r\n" +
            "Ba 109.905236      0.0        0.0\r\n" +
            "La 115.02695     100.0        0.0\r\n" +
            "La 116.02695       0.0        0.0\r\n" +
            "Ce 135.90714       0.19       0.0\r\n" +
            "Ce 137.905996      0.25       0.0\r\n" +
            "Ce 139.905442     88.48       0.0\r\n" +
            "Ce 141.909249     11.08       0.0\r\n" +
            "Pr 140.907657    100.0        0.0\r\n" +
            "Nd 141.907731     27.13       0.0\r\n" +
            "Nd 142.909823     12.18       0.0\r\n" +
            "Nd 143.910096     23.8        0.0\r\n" +
            "Nd 144.912582      8.3        0.0\r\n" +
            "Nd 145.913126     17.19       0.0\r\n" +
            "Nd 147.916901      5.76       0.0\r\n" +
            "Nd 149.9209        5.64       0.0\r\n" +
            "Pm 144.9127        0.0        0.0\r\n" +
            "Pm 146.9151        0.0        0.0\r\n" +
            "Sm 143.912009      3.1        0.0\r\n" +
            "Sm 146.914907     15.0        0.0\r\n" +
            "Sm 147.914832     11.3        0.0\r\n" +
            "Sm 148.917193     13.8        0.0\r\n" +
            "Sm 149.917285      7.4        0.0\r\n" +
            "Sm 151.919741     26.7        0.0\r\n" +
            "Sm 153.922218     22.7        0.0\r\n" +
            "Eu 150.91986      47.8        0.0\r\n" +
            "Eu 152.921243     52.2        0.0\r\n" +
            "Gd 151.919803      0.2        0.0\r\n" +
            "Gd 153.920876      2.18       0.0\r\n" +
            "Gd 154.922629     14.8        0.0\r\n" +
            "Gd 155.92213      20.47       0.0\r\n" +
            "Gd 156.923967     15.65       0.0\r\n" +
            "Gd 157.924111     24.84       0.0\r\n" +
            "Gd 159.927061     21.86       0.0\r\n" +
            "Tb 158.92535     100.0        0.0\r\n" +
            "Dy 155.924287      0.06       0.0\r\n" +
            "Dy 157.924412      0.1        0.0\r\n" +
            "Dy 159.925203      2.34       0.0\r\n" +
            "Dy 160.926939     18.9        0.0\r\n" +
            "Dy 161.926805     25.5        0.0\r\n" +
            "Dy 162.928737     24.9        0.0\r\n" +
            "Dy 163.929183     28.2        0.0\r\n" +
            "Ho 164.930332    100.0        0.0\r\n" +
            "Er 161.928787      0.14       0.0\r\n" +
            "Er 163.929211      1.61       0.0\r\n" +
            "Er 165.930305     33.6        0.0\r\n" +
            "Er 166.932061     22.95       0.0\r\n" +
            "Er 167.932383     26.8        0.0\r\n" +
            "Er 169.935476     14.9        0.0\r\n" +
            "Tm 168.934225    100.0        0.0\r\n" +
            "Yb 167.933908      0.13       0.0\r\n" +
            "Yb 169.934774      3.05       0.0\r\n" +
            "Yb 170.936338     14.3        0.0\r\n" +
            "Yb 171.936393     21.9        0.0\r\n" +
            "Yb 172.938222     16.12       0.0\r\n" +
            "Yb 173.938873     31.8        0.0\r\n" +
            "Yb 175.942576     12.7        0.0\r\n" +
            "Lu 174.940785     97.41       0.0\r\n" +
            "Lu 175.942694      2.59       0.0\r\n" +
            "Hf 129.04260     100.0        0.0\r\n" +
            "Hf 130.94142       0.0        0.0\r\n" +
            "Hf 131.943233      0.0        0.0\r\n" +
            "Hf 132.94371       0.0        0.0\r\n" +
            "Hf 133.945827      0.0        0.0\r\n" +
            "Hf 134.946561      0.0        0.0\r\n" +
            "Ta 147.06842     100.0        0.0\r\n" +
            "Ta 148.948014      0.0        0.0\r\n" +
            "W  57.02147      100.0        0.0\r\n" +
            "W  58.02147        0.0        0.0\r\n" +
            "W  59.950245       0.0        0.0\r\n" +
            "W  60.950953       0.0        0.0\r\n" +
            "W  61.954377       0.0        0.0\r\n" +
            "Re 137.05891     100.0        0.0\r\n" +
            "Re 138.95576       0.0        0.0\r\n" +
            "Os 113.08407     100.0        0.0\r\n" +
            "Os 113.953852      0.0        0.0\r\n" +
            "Os 114.955762      0.0        0.0\r\n" +
            "Os 115.95585       0.0        0.0\r\n" +
            "Os 116.958156      0.0        0.0\r\n" +
            "Os 117.958455      0.0        0.0\r\n" +
            "Os 118.961487      0.0        0.0\r\n" +
            "Ir 128.09497     100.0        0.0\r\n" +
            "Ir 129.962942      0.0        0.0\r\n" +
            "Pt 186.07932     100.0        0.0\r\n" +
            "Pt 187.961049      0.0        0.0\r\n" +
            "Pt 188.962679      0.0        0.0\r\n" +
            "Pt 189.964785      0.0        0.0\r\n" +
            "Pt 190.964947      0.0        0.0\r\n" +
            "Pt 191.967879      0.0        0.0\r\n" +
            "Au 131.04050     100.0        0.0\r\n" +
            "Hg 114.04293     100.0        0.0\r\n" +
            "Hg 115.96676       0.0        0.0\r\n" +
            "Hg 116.968269      0.0        0.0\r\n" +
            "Hg 117.968316      0.0        0.0\r\n" +
            "Hg 118.970293      0.0        0.0\r\n" +
            "Hg 119.970632      0.0        0.0\r\n" +
            "Hg 120.973481      0.0        0.0\r\n" +
            "Tl  97.05277     100.0        0.0\r\n" +
            "Tl  98.97441       0.0        0.0\t\r\n" +
            "Pb 128.05858     100.0        0.0\r\n" +
            "Pb 129.973037      0.0        0.0\r\n" +
            "Pb 130.973455      0.0        0.0\r\n" +
            "Pb 131.974455      0.0        0.0\r\n" +
            "Pb 132.975885      0.0        0.0\r\n" +
            "Pb 133.976641      0.0        0.0\r\n" +
            "Bi 156.10112     100.0        0.0\r\n" +
            "Po 87.03203      100.0        0.0\r\n" +
            "Po 88.032          0.0        0.0\r\n" +
            "At 101.04768     100.0        0.0\r\n" +
            "At 102.0875        0.0        0.0\r\n" +
            "Rn 99.06842      100.0        0.0\r\n" +
            "Rn 100.06842       0.0        0.0\r\n" +
            "Rn 101.06842       0.0        0.0\r\n" +
            "Fr 223.0197        0.0        0.0\r\n" +
            "Ra 223.0185        0.0        0.0\r\n" +
            "Ra 224.0202        0.0        0.0\r\n" +
            "Ra 228.0311        0.0        0.0\r\n" +
            "Ac 227.0278        0.0        0.0\r\n" +
            "Th 230.0331        0.0        0.0\r\n" +
            "Th 232.038053805 100.0        0.0\r\n" +
            "Pa 231.0359        0.0        0.0\r\n" +
            "U  233.0396        0.0        0.0\r\n" +
            "U  234.0409474     0.0055     0.0\r\n" +
            "U  235.043925247   0.72       0.0\r\n" +
            "U  236.0456        0.0        0.0\r\n" +
            "U  238.050785782  99.2745     0.0\r\n" +
            "Np 237.0482        0.0        0.0\r\n" +
            "Np 239.0529        0.0        0.0\r\n" +
            "Pu 238.0496        0.0        0.0\r\n" +
            "Pu 239.0522        0.0        0.0\r\n" +
            "Pu 240.0538        0.0        0.0\r\n" +
            "Pu 241.0568        0.0        0.0\r\n" +
            "Pu 242.            0.0        0.0\r\n" +
            "Pu 244.0642        0.0        0.0\r\n" +
            "Am 241.0568        0.0        0.0\r\n" +
            "Am 243.0614        0.0        0.0\r\n" +
            "Cm 243.0614        0.0        0.0\r\n" +
            "Cm 244.0627        0.0        0.0\r\n" +
            "Cm 245.0655        0.0        0.0\r\n" +
            "Cm 246.0672        0.0        0.0\r\n" +
            "Cm 247.0703        0.0        0.0\r\n" +
            "Cm 248.0723        0.0        0.0\r\n" +
            "Bk 247.0703        0.0        0.0\r\n" +
            "Bk 249.075         0.0        0.0\r\n" +
            "Cf 249.0748        0.0        0.0\r\n" +
            "Cf 250.0764        0.0        0.0\r\n" +
            "Cf 251.0796        0.0        0.0\r\n" +
            "Cf 252.0587        0.0        0.0\r\n" +
            "Cf 252.0816        0.0        0.0\r\n" +
            "Es 252.083         0.0        0.0\r\n" +
            "Fm 257.0951        0.0        0.0\r\n" +
            "Md 256.094         0.0        0.0\r\n" +
            "No 259.1009        0.0        0.0\r\n" +
            "Lr 260.105         0.0        0.0\r\n";

        /// <summary>
        /// Template rows parsed from the table; this class counts only into the lists in
        /// _compositionsArray, and uses this list as the source from which each fragment's list is
        /// built through SymbolTable(t).
        /// </summary>
        private readonly List<SymbolTable> _icisElementsArraySource;
        /// <summary>
        /// Ring closures per fragment, index-aligned with _compositionsArray: entry k belongs to
        /// the fragment whose atoms carry CompositionId k + 1.
        /// </summary>
        private readonly List<int> _numberOfRings;
        /// <summary>
        /// Reader shared by all Read and Decode helpers; each consumes lines in turn, so they must
        /// run in file order: header, counts line, atom block, bond block, then property lines and
        /// data fields.
        /// </summary>
        private StreamReader _molReader;
        /// <summary>
        /// Writer used by the Write helpers between OpenMolFileForWrite and CloseMolFileWrite; each
        /// of those helpers does nothing while it is null.
        /// </summary>
        private StreamWriter _molWriter;
        /// <summary>
        /// One element-table list per connected fragment; index 0 is created up front and further
        /// lists are appended as CalculateNumberOfCompositions finds more fragments. FoundAtom on
        /// these rows is where element counts accumulate.
        /// </summary>
        private List<List<SymbolTable>> _compositionsArray;
        /// <summary>
        /// Holds the single counts line of the last read; ReadMolFileCountsLine replaces the list
        /// each time and WriteMolFileCountsLine writes its element 0.
        /// </summary>
        private List<CountsLine> _countLineArray;
        /// <summary>
        /// Atoms in file order; in a V2000 read atom n (1-based) sits at index n - 1, which is how
        /// bond atom numbers and property lines reach it.
        /// </summary>
        private List<Atom> _atomArray;
        /// <summary>
        /// Bonds as read; FirstAtom and SecondAtom are used as 1-based atom numbers, and only bonds
        /// with BondIsActive take part in fragment, ring and write logic.
        /// </summary>
        private List<Bond> _bondArray;
        /// <summary>
        /// Up to three header lines, each with leading spaces removed and RN appended.
        /// </summary>
        private string _headerText;
        /// <summary>
        /// Outputs of the formula step for the chosen fragment; reset by
        /// GetWeightandFormulaOfDefinedElementsInMolFile and by ReleaseAllMolFileData.
        /// </summary>
        private double _weightOfComposition;
        private int _countOfRings;
        private string _calculateFormula = string.Empty;
        /// <summary>
        /// Sum of the Valence values of the table rows matched by the chosen fragment's atoms.
        /// </summary>
        private double _valenceValue;
        /// <summary>
        /// Hydrogen count derived in CalculateResultData with the net charge added; the same number
        /// is also added into the fragment's first H row.
        /// </summary>
        private int _countOfHAtoms;
        /// <summary>
        /// These take the line that follows a matching data tag in ReadMetaData and stay empty when
        /// no such tag is read.
        /// </summary>
        private string _smiles = string.Empty;
        private string _inChI = string.Empty;
        private string _inChIKey = string.Empty;
        private string _casNumber = string.Empty;
        private string _givenFormula = string.Empty;


        #endregion

        #region MolFile getters and setters
        /// <summary>
        /// CompositionsArray for array which is menus have alternative formula and compositions values
        /// </summary>
        public List<List<SymbolTable>> CompositionsArray
        {
            // Returns the live list, not a copy; ReleaseAllMolFileData swaps in a new list, so a
            // reference taken earlier keeps the old fragment lists.
            get
            {
                return _compositionsArray;
            }
        }

        /// <summary>
        /// icisElementsArraySource for array which is read elements from icis file to read molfile
        /// </summary>
        public List<SymbolTable> IcisElementsArraySource
        {
            // Returns the template list itself; rows changed through it shape every fragment list
            // built afterwards.
            get
            {
                return _icisElementsArraySource;
            }
        }
        
        /// <summary>
        /// CountLineArray for array which is read lines from molfile
        /// </summary>
        public List<CountsLine> CountLineArray
        {
            // Live list; a new one is created on every counts-line read.
            get
            {
                return _countLineArray;
            }
        }

        /// <summary>
        /// AtomArray for array which is read atoms from molfile
        /// </summary>
        public List<Atom> AtomArray
        {
            // Live list; ClearAtoms swaps in a new list on each read, so a reference taken from
            // here goes stale after the next read.
            get
            {
                return _atomArray;
            }
        }
        /// <summary>
        /// BondArray for arra which is read bonds from molfile
        /// </summary>
        public List<Bond> BondArray
        {
            get
            {
                return _bondArray;
            }
        }
        
        /// <summary>
        /// HeaderText for molfile comment text
        /// </summary>
        public string HeaderText
        {
            get
            {
                return _headerText;
            }
        }
        
        /// <summary>
        /// WeightOfComposition for molfile composition weight
        /// </summary>
        public double WeightOfComposition
        {
            // Sum of FoundAtom times AtomWeight over the chosen fragment's counted rows, including
            // the hydrogens added after valence counting.
            get
            {
                return _weightOfComposition;
            }
        }

        /// <summary>
        /// CountOfRings for molfile rings count
        /// </summary>
        public int CountOfRings
        {
            // Set from ReadRdbOfAllElementsInMolFile, so it counts each extra bond order as well
            // as ring closures; one ring with three double bonds gives 4.
            get
            {
                return _countOfRings;
            }
        }

        /// <summary>
        /// CalculateFormula for molfile atom element symbol formula 
        /// </summary>
        public string CalculateFormula
        {
            // Formula text built from counted rows, such as "C2.H6.O1.", each part ending in a
            // period.
            get
            {
                return _calculateFormula;
            }
        }

        /// <summary>
        /// ValenceValue for molfile calculate valence value
        /// </summary>
        public double ValenceValue
        {
            get
            {
                return _valenceValue;
            }
        }

        /// <summary>
        /// CountOfHAtoms for molfile unknown hydrogin count 
        /// </summary>
        public int CountOfHAtoms
        {
            get
            {
                return _countOfHAtoms;
            }
        }

        /// <summary>
        /// Smiles information from header
        /// </summary>
        public string Smiles
        {
            get
            {
                return _smiles;
            }
        }

        /// <summary>
        /// InChI information from header
        /// </summary>
        public string InChI
        {
            get
            {
                return _inChI;
            }
        }

        /// <summary>
        /// InChI Key information from header
        /// </summary>
        public string InChIKey
        {
            get
            {
                return _inChIKey;
            }
        }

        /// <summary>
        /// CAS Number information from header CASNO
        /// </summary>
        public string CasNumber
        {
            get
            {
                return _casNumber;
            }
        }

        /// <summary>
        /// the given formula is the one the mol file claims to have 
        /// </summary>
        public string GivenFormula
        {
            // Text from the line after a FORMULA data tag with all spaces removed; it is not
            // compared with CalculateFormula here.
            get
            {
                return _givenFormula;
            }
        }
        #endregion

        #region MolFile public functions

        /// <summary>
        /// Constructor for molfile class
        /// </summary>
        public MolFile()
        {
            // Each ReadCompositionIcisFile call parses the table anew into new SymbolTable
            // objects, so fragment 0's list and the template list are separate objects.
            _compositionsArray = new List<List<SymbolTable>> {ReadCompositionIcisFile()};
            _icisElementsArraySource = ReadCompositionIcisFile();
            _numberOfRings= new List<int>();

            _countLineArray= new List<CountsLine>();
            _atomArray= new List<Atom>();
            _bondArray= new List<Bond>();
            _numberOfRings = new List<int>();
            _headerText = string.Empty;
        }

        /// <summary>
        /// Free all resources of MolFile
        /// </summary>
        /// <param name="disposing">When true the method is called from non-finalizer method, no need to finalize</param>
        protected virtual void Dispose(bool disposing)
        {
            // Only the disposing path closes the reader and writer; with disposing false nothing
            // is done.
            if (!disposing)
            {
                return;
            }
            CloseMolFileRead();
            CloseMolFileWrite();
        }
        public void Dispose()
        {
            // SuppressFinalize after cleanup keeps the runtime from finalizing an object that is
            // already disposed.
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>Read composition icis file
        /// Read composition icis file and copy all information to array of class which is symbol table class
        /// This composition icis file can use all molfile file elements which is have max 400 rows. 
        /// When class is created then this composition icis file copy to array_of_composition_icis_elements and two different arrays
        /// array_of_composition_icis_elements is read only array and to use for next all composition arrays
        /// the composition_array is also inital used by this icis composition file and after then used to show and find elements and formula that dates
        ///  </summary>
        private static List<SymbolTable> ReadCompositionIcisFile()
        {
            // Preallocates for the row cap; rows are then read line by line from the embedded
            // text.
            var symbolArray = new List<SymbolTable>(base_icisfile_rows);  //set array dimension to max row count


            var stringReader = new StringReader(FileIcisMaxVersion);

            for (var rowCount = 0; rowCount < base_icisfile_rows; rowCount++)
            {
                var newLine = stringReader.ReadLine();
                // Stops at the end of the text (null) or at an empty line, so the list holds only
                // the rows before the first blank line.
                if (string.IsNullOrEmpty(newLine))
                {
                    break;
                }
                // The 0-based row index goes in with the raw line; splitting the row into values
                // is left to SymbolTable.
                var tableClass = new SymbolTable(rowCount, newLine);
                symbolArray.Add(tableClass);
            }
            return symbolArray;
        }

        protected bool OpenMolFileForRead(string fileName)
        {
            try
            {
                // Opens the file as ASCII; only a missing file becomes false, while other errors
                // such as a missing directory or denied access propagate to the caller.
                _molReader = new StreamReader(fileName, Encoding.ASCII);
                return true;
            }
            catch (FileNotFoundException)
            {
                return false;
            }
        }
        void CloseMolFileRead()
        {
            if (_molReader != null)
            {
                // Nulling the field after Close makes a second call, as from Dispose after
                // ReadMolFile, do nothing.
                _molReader.Close();
                _molReader = null;
            }
        }

        protected bool OpenMolFileForWrite(string fileName)
        {
            var result = false;
            try
            {
                // Creates or overwrites the file (append is false) as ASCII; the writer stays open
                // until CloseMolFileWrite or Dispose.
                _molWriter = new StreamWriter(fileName, false, Encoding.ASCII);
                if (_molWriter != null)
                {
                    result = true;
                }
            }
            catch (FileNotFoundException)
            {
            }
            return result;
        }
        void CloseMolFileWrite()
        {
            if (_molWriter != null)
            {
                _molWriter.Close();
                _molWriter = null;
            }
        }

        void ReadMolFileHeader()
        {
            // Reads the three header lines; a line missing at end of stream is skipped, so
            // _headerText may hold fewer than three lines.
            if (_molReader != null)
            {
                string line;

                //first clear header text
                _headerText = string.Empty;

                for (var headerCount = 0; headerCount < 3; headerCount++)
                {
                    line = _molReader.ReadLine();
                    if (line != null)
                    {
                        // Leading spaces are trimmed, so a header line written back later loses
                        // its indentation.
                        line = line.TrimStart(' ');
                        _headerText += line;
                        _headerText += RN;
                    }
                }
            }
        }

        CountsLine ReadMolFileCountsLine()
        {
            if (_molReader != null)
            {
                // A fresh list each read keeps exactly one counts line; the raw line, null at end
                // of stream included, goes straight to CountsLine.
                _countLineArray = new List<CountsLine>();
                var countsLine = new CountsLine(_molReader.ReadLine()); //pass count line only
                CountLineArray.Add(countsLine);
                return countsLine;
            }
            return null;
        }

        bool ReadMolFileAtomsLines(int atomsCount)
        {
            string line;
            
            if (_molReader != null)
            {
                ClearAtoms(atomsCount);
                for (var atomCount = 0; atomCount < atomsCount; atomCount++)
                {
                    // Each atom line gets its 1-based position as its id, so atom n lands at index
                    // n - 1 of _atomArray.
                    line = _molReader.ReadLine();  //pass line only
                    try
                    {
                        var atom = new Atom(atomCount + 1, line);
                        _atomArray.Add(atom);
                    }
                    catch (ArgumentException)
                    {
                        // An ArgumentException from Atom stops the read with false; atoms already
                        // parsed stay in _atomArray and the reader is left just past the bad line.
                        return false;
                    }
                }
            }
            return true;
        }

        private void ClearAtoms(int atomsCount)
        {
            if (AtomArray != null)
            {
                _atomArray = null;
            }
            // Whatever atomsCount is, the list starts empty and grows only with lines actually
            // parsed.
            _atomArray = new List<Atom>(); // grows as atom lines are actually read
        }

        bool ReadMolFileBondsLines(int bondsCount)
        {
            string line;

            if (_molReader != null)
            {
                ClearBonds(bondsCount);
                for (var bondCount = 0; bondCount < bondsCount; bondCount++)
                {
                    line = _molReader.ReadLine();
                    // A blank line or end of stream ends the bond block early with success,
                    // leaving fewer bonds than the counts line states.
                    if (string.IsNullOrEmpty(line))
                    {
                        break;
                    }
                    try
                    {
                        // Bonds get their 0-based loop index, unlike atoms, which get a 1-based
                        // one.
                        var bond = new Bond(bondCount, line);
                        _bondArray.Add(bond);
                    }
                    catch (ArgumentException)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        private void ClearBonds(int bondsCount)
        {
            _bondArray = new List<Bond>();   // grows as bond lines are actually read.
        }
        void WriteLastLines()
        {
            // Writes the end-of-molecule line that closes the output.
            _molWriter?.WriteLine("M  END");
        }
        void WriteMolFileBondsLines()
        {
            if (_molWriter != null)
            {
                if (BondArray != null)
                {
                    foreach (var b in BondArray)
                    {
                        // Inactive bonds are left out of the output, while the counts line is
                        // written as stored.
                        if (b.BondIsActive)
                        {
                            _molWriter.WriteLine(b.ToString());
                        }
                    }
                }
            }
        }
        void WriteMolFileAtomsLines()
        {
            if (_molWriter != null)
            {
                if (AtomArray != null)
                {
                    foreach (var a in AtomArray)
                    {
                        _molWriter.WriteLine(a.ToString());
                    }
                }
            }
        }
        void WriteMolFileCountsLine()
        {
            if (_molWriter != null)
            {
                if (CountLineArray != null)
                {
                    // Only element 0 is written, which is the single counts line kept by the last
                    // read.
                    _molWriter.WriteLine(CountLineArray[0].ToString());
                }
            }
        }

        void WriteMolFileHeader()
        {
            if (_molWriter != null)
            {
                // Header lines were stored joined by RN; here each carriage return becomes a space
                // and the text is split on the line feed. For a header "A\r\nB\r\nC\r\n" the
                // pieces are "A ", "B ", "C " and an empty string, and the first three are
                // written, each with a trailing space.
                var strSeparator = new char[] { '\n' };
                var nHeaderLines = 0;
                var strHeader = HeaderText;

                //discard all chars \r written when MolFile was created:
                strHeader = strHeader.Replace('\r', ' ');

                if (strHeader.Length > 0)
                {
                    //split header lines into string array:
                    var strArray = strHeader.Split(strSeparator);
                    if (strArray.Length == 0)
                    {
                        return;
                    }

                    //write all header lines to output file:
                    for (nHeaderLines = 0; nHeaderLines < 3; nHeaderLines++)
                    {
                        _molWriter.WriteLine(strArray[nHeaderLines]);
                    }
                }
            }
        }
        
        int GetChargeOfElements(int compositionResultIndex)
        {
            var nCharge = 0;
            // Adds up formal charge over atoms of the requested fragment; CompositionId is
            // 1-based, so index 0 matches CompositionId 1, and atoms outside any fragment
            // (CompositionId 0) never match.
            if (_compositionsArray != null && _compositionsArray.Count > compositionResultIndex)
            {
                foreach (var atom in _atomArray)
                {
                    if (atom.CompositionId - 1 != compositionResultIndex)
                    {
                        continue;
                    }
                    // A nonzero value from an M  CHG line takes precedence over the atom-line
                    // charge code for that atom.
                    var nAtomCharge = atom.ChargeLineValue;
                    if (nAtomCharge != 0)
                    {
                        nCharge = nCharge + nAtomCharge;
                        continue;
                    }
                    // Atom-line charge codes map as in the molfile standard: 1, 2, 3 give +3, +2,
                    // +1; 4 gives 0; 5, 6, 7 give -1, -2, -3; any other code, 0 included, adds
                    // nothing. An atom with code 5 and no M  CHG entry adds -1.
                    switch (atom.ChargeValue)
                    {
                        case 1:
                            nCharge += 3;
                            break;
                        case 2:
                            nCharge += 2;
                            break;
                        case 3:
                            nCharge += 1;
                            break;
                        case 4:
                            break;
                        case 5:
                            nCharge -= 1;
                            break;
                        case 6:
                            nCharge -= 2;
                            break;
                        case 7:
                            nCharge -= 3;
                            break;
                    }
                }
            }
            return (nCharge);
        }
        
        void SetSymbolTableClassCountOfH(int compositionId, int countOfH, int difference)
        {
            // An out-of-range index leaves the tables untouched.
            if (compositionId >= _compositionsArray.Count)
            {
                return;
            }
            // Passes over H rows to reach the one picked by difference: with 0 the first H row
            // gets countOfH added; with 2 or -2 the first two H rows are passed and the third
            // takes it. With too few H rows nothing is added.
            foreach (var tableClass in _compositionsArray[compositionId])
            {
                if (tableClass.AtomSymbol.Trim() != "H")
                {
                    continue; // we just want to find one "H" atom
                }
                if (difference == 0) // zero tolerance.  So the next one we find will do.
                {
                    tableClass.FoundAtom += countOfH;
                    return;
                }
                
                // negative or positive tolerance, now reduce the tolerance until we hit the absolute tolerance in a "H" atom
                // (that's why we do one at a time, because it should just be one H).
                if (difference > 0)
                {
                    difference--;
                }
                else //difference < 0
                {
                    difference++;
                }
            }
        }
        
        double GetValenceInfoOfElement(int compositionId, string findSymbol, int difference)
        {
            // Finds the row an atom of findSymbol counts toward, adds 1 to its FoundAtom and
            // returns its Valence. The magnitude of difference, not its sign, is how many matching
            // rows are skipped, so +1 and -1 both select the second row with that symbol. Returns
            // 0.0 when the index is out of range or no such row remains.
            if (compositionId < CompositionsArray.Count)
            {
                foreach (var tableClass in CompositionsArray[compositionId])
                {
                    if (findSymbol.Trim() != tableClass.AtomSymbol.Trim())
                    {
                        continue;
                    }
                    if (difference == 0)// zero tolerance.  So the next one we find will do.
                    {
                        tableClass.FoundAtom++;
                        return tableClass.Valence;
                    }
                    
                    // Each row passed over while skipping is marked DifferenceAtom, which makes
                    // the formula print a bracketed mass before that row whenever it has a nonzero
                    // FoundAtom; the selected row itself is not marked here.
                    tableClass.DifferenceAtom = true;

                    // negative or positive tolerance, now reduce the tolerance until we hit the absolute tolerance
                    if (difference > 0)
                    {
                        difference--;
                    }
                    else //difference < 0
                    {
                        difference++;
                    }
                }
            }

            return (0.0);
        }

        public int SumBondsReachingAtom(int atom)
        {
            // Sums BondType over every bond touching the 1-based atom number, without regard to
            // BondIsActive; one double and two single bonds give 4.
            if (_bondArray == null) return 0;
            
            return BondsReachingAtom(atom).Sum(bond => bond.BondType);
        }

        public IEnumerable<Bond> BondsReachingAtom(int atom)
        {
            if (_bondArray == null) return new List<Bond>();
            // Deferred LINQ query over the list instance current at call time; it runs when
            // enumerated, so later additions to that list show up, but a list swapped in by
            // ClearBonds does not.
            return _bondArray.Where(bond => bond.FirstAtom == atom || bond.SecondAtom == atom);
        }

        public Bond AnyBondReachingAtom(int atom)
        {
            if (_bondArray == null) return null;
            // Returns the first bond in list order that touches the atom, or null when none does.
            return _bondArray.FirstOrDefault(bond => bond.FirstAtom == atom || bond.SecondAtom == atom);

        }


        void ControlIfSulfurHasDoubleBounds(int compositionId, ref int doubleBonds)
        {
            // For each S atom of the fragment, subtracts one from doubleBonds per active bond of
            // order above 1 whose FirstAtom is that S; bonds where S is the SecondAtom are not
            // subtracted.
            foreach (var atom in _atomArray)
            {
                if (atom.CompositionId - 1 != compositionId)
                {
                    continue;
                }
                if (atom.AtomSymbol.Trim() != "S")
                {
                    continue;
                }
                //every multiple bond starting at a sulfur atom is not counted
                foreach (var bond in _bondArray.Where(bond => bond.BondIsActive && bond.FirstAtom == atom.AtomId && bond.BondType > 1))
                {
                    doubleBonds--;
                }
            }
        }

        int ReadRdbOfAllElementsInMolFile(int compositionId)
        {
            // Counts, for active bonds whose first atom belongs to the fragment, the order above
            // single (double adds 1, triple adds 2), then applies the sulfur adjustment and adds
            // the fragment's ring closures. A six-membered ring with three double bonds and no S
            // gives 3 + 1 = 4.
            var rdbCount = 0;
            foreach (var bond in _bondArray)
            {
                if (!bond.BondIsActive)
                {
                    continue;
                }
                var firstAtom = bond.FirstAtom;
                // The bond's first atom number is 1-based, hence the - 1; only that end's fragment
                // is checked, since both ends of an active bond are put in the same fragment by
                // CalculateNumberOfCompositions.
                if (_atomArray[firstAtom - 1].CompositionId - 1 != compositionId)
                {
                    continue;
                }
                rdbCount = rdbCount + (bond.BondType - 1);
            }
            ControlIfSulfurHasDoubleBounds(compositionId, ref rdbCount);
            // A fragment without a _numberOfRings entry contributes no rings.
            if (compositionId < _numberOfRings.Count)
            {
                rdbCount += _numberOfRings[compositionId];
            }
            return (rdbCount);
        }

        double ReadValenceInfoOfAllElementsInMolFile(int compositionResultIndex)
        {
            // Calls GetValenceInfoOfElement once per atom of the fragment, which both sums Valence
            // and tallies FoundAtom for each element; an atom whose symbol has no table row adds
            // 0.0 and is not counted.
            var findResult = 0.0;
            foreach (var atom in _atomArray)
            {
                if (atom.CompositionId - 1 != compositionResultIndex)
                {
                    continue;
                }
                // MassDifference selects the isotope row, so an atom with MassDifference 0 counts
                // toward the first row of its symbol.
                findResult += GetValenceInfoOfElement(compositionResultIndex, atom.AtomSymbol, atom.MassDifference);
            }
            return (findResult);
        }

        void AnalyseBondsArraysAndRings(ref ArrayList bonds, ref bool isChanges, ref int nextRingId, int compositionId)
        {
            //get next ring id for read one molfile
            var ringId = nextRingId;
            // Flood fill over bond pairs: bonds holds 0-based atom indices, two per bond. When
            // isChanges is true on entry, the first atom of the first remaining pair seeds a new
            // fragment with RingGroup ringId and CompositionId compositionId.
            if (isChanges)
            {
                _atomArray[(int)bonds[0]].RingGroup = ringId;
                _atomArray[(int)bonds[0]].CompositionId = compositionId;

            }
            isChanges = false;

            var count = 0;
            // Walks pairs without advancing count after a removal, since the next pair then slides
            // into the same position.
            while (count < bonds.Count)
            {
                var first = (int)bonds[count];
                var second = (int)bonds[count + 1];
                //control if this bonds is present in any control group
                if (_atomArray[first].RingGroup == 0 && _atomArray[second].RingGroup == 0)
                {
                    // Neither atom is reached yet, so the pair is left for a later pass.
                    count += 2;
                    continue;
                }
                var ringGroupFirst = _atomArray[first].RingGroup;
                var ringGroupSecond = _atomArray[second].RingGroup;
                // One end is inside the fragment and the other is not: the outside atom is pulled
                // in and the pair dropped.
                if (ringGroupFirst > 0 && ringGroupSecond == 0)
                {
                    //the first is inside but second not , so move second to this group
                    _atomArray[second].RingGroup = ringId;
                    _atomArray[second].CompositionId = compositionId;
                    //remove this bond info it is not need one more time
                    bonds.RemoveAt(count + 1);
                    // Removing at count + 1 before count keeps both indices valid; the next branch
                    // removes at count twice for the same effect.
                    bonds.RemoveAt(count);
                    isChanges = true;
                    continue;
                }
                if (ringGroupSecond > 0 && ringGroupFirst == 0)
                {
                    //the second is inside but first is not , so move first to this group
                    _atomArray[first].RingGroup = ringId;
                    _atomArray[first].CompositionId = compositionId;
                    //remove this bond info it is not need one more time
                    bonds.RemoveAt(count);
                    bonds.RemoveAt(count);
                    isChanges = true;
                    continue;
                }
                //need to create new ring
                ringId++;
                //remove this bond info it is not need one more time
                bonds.RemoveAt(count + 1);
                // Both atoms are already inside, so this bond closes a ring and ringId was raised
                // before the pair is dropped; with ringId starting at 1, the closures so far are
                // ringId - 1.
                bonds.RemoveAt(count);
                isChanges = true;
            }
            // The raised ringId goes back to the caller so closures keep counting across passes.
            nextRingId = ringId;
        }

        void GetWeightandFormulaOfDefinedElementsInMolFile(int compositionId)
        {
            // martixSb collects parts for counted rows ahead of the first counted C row; otherSb
            // receives C first, then those collected parts, then every later row.
            var isMartixFind = false;
            var otherSb = new StringBuilder();
            var martixSb = new StringBuilder();
            _calculateFormula = string.Empty;
            _weightOfComposition = (0.0);

            // An out-of-range index leaves the formula empty and the weight 0.
            if (compositionId >= CompositionsArray.Count)
            {
                return;
            }
            foreach (var atom in CompositionsArray[compositionId])
            {
                // Rows without a count are skipped. With counts H 6, C 2, O 1 and table order H,
                // C, O: "H6." goes into martixSb, then "C2." plus "H6." into otherSb, then "O1.",
                // giving "C2.H6.O1.".
                if (atom.FoundAtom <= 0)
                {
                    continue;
                }
                // Weight is count times the row's AtomWeight, summed over counted rows.
                _weightOfComposition += (atom.FoundAtom * atom.AtomWeight);
                if (isMartixFind)
                {
                    // Rows marked DifferenceAtom get their AtomWeight cut to an integer in
                    // brackets before the symbol; an AtomWeight of 13.0034 gives "[13]".
                    if (atom.DifferenceAtom)
                    {
                        otherSb.Append("[");
                        otherSb.Append(((int)atom.AtomWeight).ToString(CultureInfo.InvariantCulture));
                        otherSb.Append("]");
                    }
                    otherSb.Append(atom.AtomSymbol.Trim());
                    otherSb.Append(atom.FoundAtom.ToString(CultureInfo.InvariantCulture));
                    otherSb.Append(".");
                    continue;
                }

                // atoms found before carbon are collected and written after carbon
                switch (atom.AtomSymbol.Trim())
                {
                    // The first counted C row sets isMartixFind; any later C row then goes
                    // straight to otherSb through the branch above.
                    case "C":
                        if (atom.DifferenceAtom)
                        {
                            otherSb.Append("[");
                            otherSb.Append(((int)atom.AtomWeight).ToString(CultureInfo.InvariantCulture));
                            otherSb.Append("]");
                        }
                        otherSb.Append(atom.AtomSymbol.Trim());
                        otherSb.Append(atom.FoundAtom.ToString(CultureInfo.InvariantCulture));
                        otherSb.Append(".");
                        otherSb.Append(martixSb);
                        isMartixFind = true;
                        break;
                    default:
                        if (atom.DifferenceAtom)
                        {
                            martixSb.Append("[");
                            martixSb.Append(((int)atom.AtomWeight).ToString(CultureInfo.InvariantCulture));
                            martixSb.Append("]");
                        }
                        martixSb.Append(atom.AtomSymbol.Trim());
                        martixSb.Append(atom.FoundAtom.ToString(CultureInfo.InvariantCulture));
                        martixSb.Append(".");
                        break;
                }
            }
            // Without any counted C row the formula is the parts in plain table order.
            _calculateFormula = isMartixFind ? otherSb.ToString() : martixSb.ToString();
        }
        void CalculateNumberOfCompositions()
        {
            // Groups atoms into connected fragments and counts ring closures per fragment. For a
            // triangle of atoms 1, 2, 3 the pairs are (0,1), (1,2), (2,0): atom 0 seeds fragment
            // 1, (0,1) adds atom 1, (1,2) adds atom 2, (2,0) finds both inside and raises ringId
            // to 2; the pairs run out, so _numberOfRings gets 2 - 1 = 1.
            var bonds = new ArrayList();
            var found = 1;
            var changes = true;
            var ringId = 1;
            // Only active bonds enter; an atom with no active bond keeps CompositionId 0 and
            // belongs to no fragment, so no later step counts it.
            foreach (var bond in _bondArray)
            {
                if (bond.BondIsActive)
                {
                    // Bond atom numbers are 1-based, so 1 is subtracted to get _atomArray indices.
                    bonds.Add(bond.FirstAtom - 1);
                    bonds.Add(bond.SecondAtom - 1);
                }
            }

            // Repeats passes until every pair is consumed; pairs not reachable from the current
            // fragment survive a pass unchanged.
            while (bonds.Count > 0)
            {
                AnalyseBondsArraysAndRings(ref bonds, ref changes, ref ringId, found);
                if (bonds.Count > 0)
                {
                    if (changes)
                    {
                        // The last pass changed something, so another runs without seeding, to
                        // pull in atoms reached through the newly added ones.
                        changes = false;
                    }
                    else
                    {
                        // A pass with no change means the current fragment is complete: its
                        // closures are stored, the next fragment gets its own list of table rows,
                        // and changes is set so the next pass seeds from the first remaining pair.
                        var dow = new List<SymbolTable>();
                        foreach (var t in _icisElementsArraySource)
                        {
                            var icisElementItem = new SymbolTable(t);
                            dow.Add(icisElementItem);  //copy all elements to new composition
                        }
                        _compositionsArray.Add(dow);
                        _numberOfRings.Add(ringId - 1);
                        found++;
                        ringId = 1;
                        changes = true;
                    }
                }
                else
                {
                    // All pairs are consumed, so the closures of the last fragment are stored.
                    _numberOfRings.Add(ringId - 1);
                }
            }
        }


        #endregion
        #region MolFile public functions
        /// <summary>
        /// Release molfile all data
        /// Clear SymbolTableClass array which is very important.
        /// If not clear before new data is read then wrong values 
        /// at wrong case can be created
        /// </summary>
        public void ReleaseAllMolFileData()
        {
            if (IcisElementsArraySource == null)
            {
                return;
            }

            //clear composition array if present
            if (CompositionsArray != null)
            {
                // Dropping the lists discards every FoundAtom and DifferenceAtom tally from an
                // earlier calculation, since the new lists are built from the template.
                CompositionsArray.Clear();
                _compositionsArray = null;
            }

            //re initialize composition array 
            var dow = new List<SymbolTable>();

            foreach (var t in _icisElementsArraySource)
            {
                var icisElementItem = new SymbolTable(t);
                dow.Add(icisElementItem);    //copy all elements to new composition, because this case is new
            }

            // Only one fragment list remains; CalculateNumberOfCompositions appends the others.
            _compositionsArray = new List<List<SymbolTable>> { dow};


            //clear atoms data ring_group & group_counts
            if (_atomArray != null && _atomArray.Count > 0)
            {
                foreach (var atom in _atomArray)
                {
                    // RingGroup 0 marks an atom as not yet reached by the flood fill, so both
                    // fields must be reset before fragments are computed again.
                    atom.RingGroup = 0;
                    atom.CompositionId = 0;
                }
            }

            //clear number of rings array
            _numberOfRings.Clear();
            _valenceValue = 0.0;
            _countOfHAtoms = 0;
            _weightOfComposition = 0.0;
            _countOfRings = 0;
            _calculateFormula = string.Empty;
        }

        #region MolFile results
        /// <summary>
        /// Calculate result data for decreased rdb and valence values
        /// </summary>
        /// <param name="compositionResultIndex"></param>
        public void CalculateResultData(int compositionResultIndex)
        {
            //clear data
            ReleaseAllMolFileData();

            //find bonds and composition groups
            CalculateNumberOfCompositions();

            //calculate valence value
            _valenceValue = ReadValenceInfoOfAllElementsInMolFile(compositionResultIndex);

            //calculate rdb value
            _countOfRings = ReadRdbOfAllElementsInMolFile(compositionResultIndex);

            //calculate H count values
            _countOfHAtoms = (int)((_countOfRings - 1.0 - ValenceValue) / -0.5);
            // By here _countOfHAtoms is (rdb - 1 - valence) / -0.5 cut toward zero, that is 2 ×
            // (valence + 1 - rdb) before truncation; valence 6.0 and rdb 4 give 6. The fragment's
            // net charge is then added, so a charge of +1 makes it 7. compositionResultIndex is
            // 0-based throughout.
            _countOfHAtoms += GetChargeOfElements(compositionResultIndex);
            // The hydrogen count goes into the first H row so formula and weight include it; this
            // must come after valence counting and before the formula step.
            SetSymbolTableClassCountOfH(compositionResultIndex, CountOfHAtoms, 0);
            // Formula and weight read the FoundAtom values set by the steps above, which is why
            // this comes last.
            GetWeightandFormulaOfDefinedElementsInMolFile(compositionResultIndex);
        }
        #endregion
        #endregion
        #region MolFile read functions
        /// <summary>
        /// Returns false when the file is missing; otherwise the decoder's result is returned after
        /// the reader is closed.
        /// </summary>
        public bool ReadMolFile (string fileName)
        {
            if (!OpenMolFileForRead(fileName)) return false;
            ReadMolFileHeader();
            // CountsLine.VersionString decides the decoder: exactly "V3000" selects the V3000
            // path, and any other value, empty included, is decoded as V2000.
            var countsLine=ReadMolFileCountsLine();

            bool returnValue;
            // old style V2000 files have 3 or 4 digit atoms and bonds
            // V3000 files can support up to 999999999 (*.sdf can contain thousands)
            // here we see if the file is V3000 (we check line 5 which reads
            // (from zero) 'V2000' or 'V3000'
            // although this isn't what the V3000 specification says it gets around the problem
            // that the atoms and bonds will be above 999 in a *.sdf file, which can hold MANY molecules
            switch (countsLine.VersionString)
            {
                case "V3000":
                    returnValue = DecodeV3000File(countsLine);
                    break;
                default:
                    returnValue = DecodeV2000File(countsLine);
                    break;
            }
            CloseMolFileRead();
            return returnValue;
        }


        public bool ReadMolFile(StreamReader stream)
        {
            // The caller's reader becomes the shared reader, and CloseMolFileRead at the end
            // closes it, and with it the underlying stream, then clears the field, so the stream
            // cannot be read afterwards.
            _molReader = stream;
            if (_molReader == null) return false;
            ReadMolFileHeader();
            var countsLine=ReadMolFileCountsLine();
            bool returnValue;

            // old style V2000 files have 3 or 4 digit atoms and bonds
            // V3000 files can support up to 999999999 (*.sdf can contain thousands)
            // here we see if the file is V3000 (we check line 5 which reads
            // (from zero) 'V2000' or 'V3000'
            // although this isn't what the V3000 specification says it gets around the problem
            // that the atoms and bonds will be above 999 in a *.sdf file, which can hold MANY molecules
            switch (countsLine.VersionString)
            {
                case "V3000":
                    returnValue=DecodeV3000File(countsLine);
                    break;
                default:
                    returnValue=DecodeV2000File(countsLine);
                    break;
            }
            CloseMolFileRead();
            return returnValue;

        }
        #endregion MolFile read functions

        protected void Normalize(double normalizeTo)
        {
            var bonds = BondArray;
            var atoms = AtomArray;

            // Scales all coordinates so the longest bond, measured by Bond.CalculateLength against
            // the atom list, becomes normalizeTo; a longest bond of 1.54 with normalizeTo 1.0
            // gives a scale of about 0.649.
            var longestLength = 0.0;
            foreach (var bond in bonds)
            {
                var length = bond.CalculateLength(atoms);
                if (length > longestLength) longestLength = length;
            }
            // With no bonds, or a longest bond under 0.01, coordinates are left as they are, which
            // also avoids dividing by zero.
            if (longestLength < 0.01) return;
            var scale = normalizeTo / longestLength;
            foreach (var atom in atoms)
            {
                // Every atom is scaled about the origin, bonded or not.
                atom.XPos *= scale;
                atom.YPos *= scale;
                atom.ZPos *= scale;
            }
        }

        bool DecodeV3000File(CountsLine countLine)
        {
            // Atoms and bonds from an earlier read are dropped before parsing; the numbers passed
            // in do not limit the lists.
            ClearAtoms(20); //this is probably sensible not just for this file flavour case
            ClearBonds(20);

            // Feeds lines to V3000Parse until it answers true, which here means stop reading
            // rather than success.
            while (_molReader.ReadLine() is string newLine)
            {
                if (V3000Parse(newLine,countLine))	// (EOF is handled inside the function)
                    return true;
            }
            // Reaching end of stream before any stop answer returns false.
            return false;	// Unexpected EOF
        }

        bool V3000Parse(string newLine, CountsLine countLine)
        {
            var text = newLine;
            // Any line not starting with "M  " ends reading at once.
            var nextThreeChars = text.Substring(0, 3);
            if (nextThreeChars != "M  ")
            {
                return true;
            }
            text = text.Remove(0, 3);
            nextThreeChars = text.Substring(0, 3);

            // "M  END" stops reading; after a complete connection table this is the line that ends
            // the loop.
            if (nextThreeChars == "END")
            {
                return true;
            }
            if (nextThreeChars != "V30")
            {
                return true;	// Ignore other M lines
            }
            // We are reading an 'M V30' line
            if ((text.Length <= 3) || (text[3] != ' '))
            {
                return true;	// Ignore other M lines
            }
            // Drops "V30 " so the text now starts at the keyword after it.
            text = text.Remove(0, 4); // 'M V30 '
            if (text.Length <= 6)
            {
                return true;	// THROW V3000 Formatting error
            }
            // Compares six characters, the word BEGIN and its trailing space, then requires CTAB.
            nextThreeChars = text.Substring(0, 6); // 'BEGIN '
            if (nextThreeChars != "BEGIN ")
            {
                return true;
            }
            text = text.Remove(0, 6);
            if ((text.Length < 4) || (text.Substring(0, 4) != "CTAB"))
            {
                return true;
            }

            // ParseConnectionTable answers true to stop on a malformed or truncated block; a false
            // answer goes on to check the closing line.
            if (ParseConnectionTable(countLine))
            {
                return true;
            }

            if (CheckLineStartsWith("M  V30 END CTAB"))
            {
                return true;
            }
            // False is returned when the line after the connection table starts with "M  V30 END
            // CTAB"; DecodeV3000File then keeps reading until a later line stops it.
            return false;			// Unexpected EOF
        }

        bool ParseConnectionTable(CountsLine countLine)
        {
        // Expects the COUNTS line next; a missing line stops reading.
        var newLine = _molReader.ReadLine(); // 'M  V30 COUNTS 9 9 0 0 0'
            // Which should start with "M  V30 " because the "COUNTS" line is externally created
            if (newLine == null)
            {
                return true;
            }
            var text = newLine;
            var nextThreeChars = text.Substring(0, 3); // 'M  '
            if (nextThreeChars != "M  ")
            {
                // A line without the "M  " prefix gives false, which V3000Parse handles like a
                // completed table, by checking the next line for END CTAB.
                return false;
            }
            text = text.Remove(0, 3);
            if (text.Length < 4)
            {
                return true;
            }

            nextThreeChars = text.Substring(0, 4); // 'V30 '
            if (nextThreeChars != "V30 ")
            {
                return true;
            }
            text = text.Remove(0, 4);
            if ((text.Length < 7) || (text.Substring(0, 7) != "COUNTS "))
            {
                return true;
            }

            // The text after "COUNTS " goes to CountsLine.ReadV3000Counts, whose Atoms and Bonds
            // then size the tables below; a true answer stops reading.
            if(countLine.ReadV3000Counts(text.Remove(0,7)))
            {
                return true;
            }

            if (CheckLineStartsWith("M  V30 BEGIN ATOM"))
            {
                return true;
            }

            // Sections must come in this order: BEGIN ATOM, the atom lines, END ATOM, BEGIN BOND,
            // the bond lines, END BOND; the first mismatch returns true.
            ParseAtomTable3000(countLine);

            if (CheckLineStartsWith("M  V30 END ATOM"))
            {
                return true;
            }

            if (CheckLineStartsWith("M  V30 BEGIN BOND"))
            {
                return true;
            }

            ParseBondTable3000(countLine);

            if (CheckLineStartsWith("M  V30 END BOND"))
            {
                return true;
            }

            // All sections matched.
            return false;
        }

        bool CheckLineStartsWith(string mustStartWith)
        {
            // next line must start with the specified string, else invalid
            var nextLine = _molReader.ReadLine();
            // True means invalid: end of stream or a line without the required prefix; the line is
            // consumed either way.
            if (nextLine == null)
            {
                return true;
            }
            return !nextLine.StartsWith(mustStartWith);
        }

        void ParseAtomTable3000(CountsLine countLine)
        {
            // Reads exactly countLine.Atoms lines as atoms, whatever they contain; unlike the
            // V2000 reader, no position-based id is passed.
            ClearAtoms(countLine.Atoms);
            // if counts are wrong we'll get an EIEIO here, but let it go
            for (var atoms = 0; atoms < countLine.Atoms; atoms++)
            {
                var atom = new Atom(_molReader.ReadLine());
                _atomArray.Add(atom);
            }
        }
        void ParseBondTable3000(CountsLine countLine)
        {
            // Reads exactly countLine.Bonds lines as bonds, with no index passed.
            ClearBonds(countLine.Bonds);
            // if counts are wrong we'll get an EIEIO here, but let it go
            for (var bonds = 0; bonds < countLine.Bonds; bonds++)
            {
                var bond = new Bond(_molReader.ReadLine());
                _bondArray.Add(bond);
            }
        }

        /// <summary>
        /// Read V2000 File, the most common file structure from a variety of sources
        /// </summary>
        /// <param name="countLine"></param>
        /// <returns></returns>
        bool DecodeV2000File(CountsLine countLine)
        {
            // Atoms, then bonds, then property lines and data fields; a failure in the atom or
            // bond block returns before ReadMetaData, so trailing lines are not read.
            var countsAtoms = countLine.Atoms;
            var countsBonds = countLine.Bonds;

            // read atom ines
            if (!ReadMolFileAtomsLines(countsAtoms))
            {
                return false;
            }
            // read bonds lines
            if (!ReadMolFileBondsLines(countsBonds))
            {
                return false;
            }
            ReadMetaData();

            return true;
        }

        void ReadMetaData()
        {
            // Reads until end of stream, testing each line against every pattern independently; a
            // tag match consumes the following line as its value.
            do
            {
                var newLine = _molReader.ReadLine();
                if(string.IsNullOrEmpty(newLine))
                {
                    continue;   // still want the EOF exit check
                }
                if (newLine.StartsWith("M  CHG", StringComparison.OrdinalIgnoreCase))
                {
                    DecodeChargeLine(newLine);
                }

                if (newLine.StartsWith("M  ISO", StringComparison.OrdinalIgnoreCase))
                {
                    DecodeIsotopeLine(newLine);
                }

                if (newLine.StartsWith("M  RAD", StringComparison.OrdinalIgnoreCase))
                {
                    DecodeRadicalLine(newLine);
                }
                // IndexOf > 0 requires something before the tag, as in the form ">  <SMILES>"; a
                // line that starts with the tag itself is not matched.
                if (newLine.IndexOf("<SMILES>", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    _smiles = _molReader.ReadLine();
                }
                if (newLine.IndexOf("<STDINCHI>", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    _inChI = _molReader.ReadLine();
                }
                if (newLine.IndexOf("<STDINCHIKEY>", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    _inChIKey = _molReader.ReadLine();
                }
                if (newLine.IndexOf("<CASNO>", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    _casNumber = _molReader.ReadLine();
                }
                if (newLine.IndexOf("<FORMULA>", StringComparison.OrdinalIgnoreCase) > 0)
                {
                    _givenFormula = _molReader.ReadLine();
                    // Spaces are stripped, so "C2 H6 O" is stored as "C2H6O".
                    _givenFormula = _givenFormula.Replace(" ", "");
                }
                // Alias lines start with "A "; DecodeAliasLine consumes the line after it when the
                // atom number is valid.
                if (newLine.StartsWith("A ", StringComparison.OrdinalIgnoreCase))
                {
                    DecodeAliasLine(newLine);
                }
            } while (!_molReader.EndOfStream);
        }

        private void DecodeAliasLine(string newLine)
        {
            //get atom number
            newLine = newLine.TrimStart(new[] { 'A', 'a', ' ' });

            // After leading A, a and spaces are trimmed, "A    3" leaves "3"; only numbers from 1
            // to the atom count are accepted. Otherwise the alias text line is not read here, and
            // the loop in ReadMetaData processes it as an ordinary line.
            if (int.TryParse(newLine.Trim(), out var atomNumber) && atomNumber > 0 && atomNumber <= _atomArray.Count)
            {
                //set data if one or more of them is present
                var text = _molReader.ReadLine();
                // The converted alias replaces the atom's symbol, so later lookups in the element
                // table use the alias text.
                _atomArray[atomNumber - 1].AtomSymbol = ConvertAliasText(text);
                _atomArray[atomNumber - 1].AliasLinePresent = true;
            }
        }

        private string ConvertAliasText(string aliasText)
        {
            // Listed alias strings map to fixed replacements; any other text has each period
            // replaced by a space, so "Cu." becomes "Cu ".
            switch (aliasText)
            {
                //example [Cu] ChemBioDraw exports
                case "+.":
                    return " ";
                //from ChemAxon code has this not sure why
                case "+H+":
                    return "H";
                //from ChemAxon code has this not sure why
                case "-H+":
                    return "-H";
                //ChemDraw loses all period chars in metalcenter atom so use [.+] on export
                case ".+":
                    return "";
                //from ChemAxon code has this not sure why
                case "[M+2H]2+":
                    return "[M+2H]2";
                //from ChemAxon code has this not sure why
                case "[M+3H]3+":
                    return "[M+3H]3";
                //from ChemAxon code has this not sure why
                case "[2M+H]+":
                    return "[2M+H]";
                default:
                    return aliasText.Replace('.', ' ');
            }
        }

        /// <summary>
        /// Decode deprecated property block line "M  RAD"
        /// Number of changes : 8
        /// Format: "M  RAD  2   2   1   4   2""
        /// </summary>
        /// <param name="newLine"></param>
        private void DecodeRadicalLine(string newLine)
        {
            // Lines of six characters or fewer carry no entries.
            if (newLine.Length <= 6)
            {
                return;
            }
            // Clip off the 'M  RAD', we allow start position to be anything in case it was an unexpected width
            newLine = newLine.Substring(6, newLine.Length - 6);
            // After the six-character tag is cut off, the entry count is read from a
            // three-character field, then each entry as a four-character atom number and a
            // four-character value. "M  RAD  2   2   1   4   2" gives count 2, atom 2 with 1 and
            // atom 4 with 2.
            var resultTuple = Bond.GetNextIntValue(ref newLine, 3);
            if (resultTuple.Item1)
            {
                var countChanges = resultTuple.Item2;
                for (var lineCount = 0; lineCount < countChanges; lineCount++)
                {
                    // Fewer than eight characters left means the entries run out before the count;
                    // the rest are ignored.
                    if (newLine.Length < 8)
                    {
                        //minimum for data:  4 characters + 4 characters
                        return;
                    }
                    // An unparsable field skips that entry but still uses up one of countChanges.
                    var atomIdTuple = Bond.GetNextIntValue(ref newLine, 4);
                    if (!atomIdTuple.Item1)
                    {
                        continue;
                    }
                    var atomId = atomIdTuple.Item2;
                    var chargeValueTuple = Bond.GetNextIntValue(ref newLine, 4);
                    if (!chargeValueTuple.Item1)
                    {
                        continue;
                    }
                    var charge = chargeValueTuple.Item2;

                    var atomArray = AtomArray;
                    // Atom numbers outside 1 to Count are ignored; valid ones index AtomArray at
                    // atomId - 1.
                    if (atomArray.Count < atomId || atomId <= 0) continue;
                    var index = atomId - 1;
                    atomArray[index].RadicalLineValue = charge;
                    atomArray[index].RadicalLinePresent = true;
                }
            }
        }

        /// <summary>
        /// Decode deprecated property block line "M  CHG"
        /// Number of changes : 8
        /// Format: "M  CHG  2   2  -1   4   1"
        /// </summary>
        /// <param name="newLine"></param>
        void DecodeChargeLine(string newLine)
        {
            // Same layout as the radical line: for "M  CHG  2   2  -1   4   1" atom 2 gets -1 and
            // atom 4 gets 1.
            if (newLine.Length <= 6)
            {
                return;
            }
            // Clip off the 'M  CHG', we allow start position to be anything in case it was an unexpected width
            newLine = newLine.Substring(6, newLine.Length - 6);
            var resultTuple = Bond.GetNextIntValue(ref newLine, 3);
            if (resultTuple.Item1)
            {
                var countChanges = resultTuple.Item2;
                for (var lineCount = 0; lineCount < countChanges; lineCount++)
                {
                    if (newLine.Length < 8)
                    {
                        //minimum for data:  4 characters + 4 characters
                        return;
                    }
                    var atomIdTuple = Bond.GetNextIntValue(ref newLine, 4);
                    if (!atomIdTuple.Item1)
                    {
                        continue;
                    }
                    var atomId = atomIdTuple.Item2;
                    var chargeValueTuple = Bond.GetNextIntValue(ref newLine, 4);
                    if (!chargeValueTuple.Item1)
                    {
                        continue;
                    }
                    var charge = chargeValueTuple.Item2;
                    var atomArray = AtomArray;
                    if (atomArray.Count < atomId || atomId <= 0)
                    {
                        continue;
                    }
                    // GetChargeOfElements prefers this value over the atom-line charge code when
                    // it is nonzero; ChargeLinePresent records that a charge line named the atom
                    // even when the value is 0.
                    atomArray[atomId - 1].ChargeLineValue = charge;
                    atomArray[atomId - 1].ChargeLinePresent = true;
                }
            }
        }

        /// <summary>
        /// Decode deprecated property block line "M  ISO"
        /// Number of changes : 8
        /// Format: "M  ISO  1   1  37 "
        /// </summary>
        /// <param name="newLine"></param>
        void DecodeIsotopeLine(string newLine)
        {
            // Same layout again; the value read, kept in charge, is stored as the atom's isotope
            // entry.
            if (newLine.Length <= 6)
            {
                return;
            }
            // Clip off the 'M  ISO', we allow start position to be anything in case it was an unexpected width
            newLine = newLine.Substring(6, newLine.Length - 6);
            var resultTuple = Bond.GetNextIntValue(ref newLine, 3);
            if (resultTuple.Item1)
            {
                var countChanges = resultTuple.Item2;
                for (var lineCount = 0; lineCount < countChanges; lineCount++)
                {
                    if (newLine.Length < 8)
                    {
                        //minimum for data:  4 characters + 4 characters
                        return;
                    }
                    var atomIdTuple = Bond.GetNextIntValue(ref newLine, 4);
                    if (!atomIdTuple.Item1)
                    {
                        continue;
                    }
                    var atomId = atomIdTuple.Item2;
                    var chargeValueTuple = Bond.GetNextIntValue(ref newLine, 4);
                    if (!chargeValueTuple.Item1)
                    {
                        continue;
                    }
                    var charge = chargeValueTuple.Item2;

                    var atomArray = AtomArray;
                    if (atomArray.Count < atomId || atomId <= 0)
                    {
                        continue;
                    }

                    // Only IsotopeLineValue is set; no presence flag is recorded for isotope
                    // entries.
                    atomArray[atomId - 1].IsotopeLineValue = charge;
                }
            }
        }

        public bool WriteMolFile(string fileName)
        {
            // Writes only when the file opened and both atom and bond lists exist; sections follow
            // in the order header, counts line, atoms, active bonds, end line.
            if (OpenMolFileForWrite(fileName) && _atomArray != null && _bondArray != null)
            {
                WriteMolFileHeader();
                WriteMolFileCountsLine();
                WriteMolFileAtomsLines();
                WriteMolFileBondsLines();
                WriteLastLines();
                // The writer is closed right after the end line, so the file is complete when true
                // is returned.
                CloseMolFileWrite();
                return true;
            }
            return false;
        }
    }
}
