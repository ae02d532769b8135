/*
 * Holds the program's fixed texts as static members: a culture setting and one licence text per
 * third-party part, each string built once when the class is first used and never changed
 * afterwards. The four MIT-licensed parts share a single constant body and differ only in their
 * property name, so their texts are equal; the Inno Setup and BSD texts are written out in full.
 * Inside every text, a blank line ("\n\n") separates paragraphs and a single "\n" separates
 * numbered or starred items, so the line breaks carry the whole layout.
 */
using System.Globalization;

namespace RTLSStart.Properties
{
    /// <summary>
    /// The program's texts: the culture for formatted values and the licences of the third-party
    /// parts that the About dialog lists.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// This is a const string, so each heading-plus-body concatenation below is itself a
        /// constant expression. Editing this body changes all four MIT entries at once.
        /// </summary>
        private const string MitLicense =
            "Permission is hereby granted, free of charge, to any person obtaining a copy of this software and associated documentation files (the \"Software\"), to deal in the Software without restriction, including without limitation the rights to use, copy, modify, merge, publish, distribute, sublicense, and/or sell copies of the Software, and to permit persons to whom the Software is furnished to do so, subject to the following conditions:\n\n" +
            "The above copyright notice and this permission notice shall be included in all copies or substantial portions of the Software.\n\n" +
            "THE SOFTWARE IS PROVIDED \"AS IS\", WITHOUT WARRANTY OF ANY KIND, EXPRESS OR IMPLIED, INCLUDING BUT NOT LIMITED TO THE WARRANTIES OF MERCHANTABILITY, FITNESS FOR A PARTICULAR PURPOSE AND NONINFRINGEMENT. IN NO EVENT SHALL THE AUTHORS OR COPYRIGHT HOLDERS BE LIABLE FOR ANY CLAIM, DAMAGES OR OTHER LIABILITY, WHETHER IN AN ACTION OF CONTRACT, TORT OR OTHERWISE, ARISING FROM, OUT OF OR IN CONNECTION WITH THE SOFTWARE OR THE USE OR OTHER DEALINGS IN THE SOFTWARE.";

        /// <summary>
        /// Null means the culture of the current thread.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// Written out as one piece rather than built from the shared body. Its four numbered
        /// conditions are joined by single newlines, and the paragraphs before them by blank lines.
        /// </summary>
        internal static string fileLicenseInnoSetup { get; } =
            "Inno Setup License\n\n" +
            "Except where otherwise noted, all of the documentation and software included in the Inno Setup package is copyrighted by its authors.\n\n" +
            "This software is provided \"as-is,\" without any express or implied warranty. In no event shall the author be held liable for any damages arising from the use of this software.\n\n" +
            "Permission is granted to anyone to use this software for any purpose, including commercial applications, and to alter and redistribute it, provided that the following conditions are met:\n\n" +
            "1. All redistributions of source code files must retain all copyright notices that are currently in place, and this list of conditions without modification.\n" +
            "2. All redistributions in binary form must retain all occurrences of the above copyright notice and web site addresses that are currently in place (for example, in the About boxes).\n" +
            "3. The origin of this software must not be misrepresented; you must not claim that you wrote the original software. If you use this software to distribute a product, an acknowledgment in the product documentation would be appreciated but is not required.\n" +
            "4. Modified versions in source or binary form must be plainly marked as such, and must not be misrepresented as being the original software.";

        /// <summary>
        /// The heading is followed by a blank line and then the shared body. The three properties
        /// after this one repeat the same form, so a part under another licence needs a full text
        /// of its own, as the Inno Setup and BSD entries have.
        /// </summary>
        internal static string fileLicenseCaliburnMicro { get; } = "The MIT License (MIT)\n\n" + MitLicense;

        internal static string fileLicenseControlzEx { get; } = "The MIT License (MIT)\n\n" + MitLicense;

        internal static string fileLicenseMahAppsMetro { get; } = "The MIT License (MIT)\n\n" + MitLicense;

        /// <summary>
        /// Same text as the other MIT entries; only the property name tells them apart.
        /// </summary>
        internal static string fileLicenseMahAppsMetroIconPacks { get; } = "The MIT License (MIT)\n\n" + MitLicense;

        /// <summary>
        /// Heading and body form one literal here, unlike the MIT entries. The three conditions are
        /// starred lines joined by single newlines, and the capitalised disclaimer follows after a
        /// blank line.
        /// </summary>
        internal static string fileLicenseNLog { get; } =
            "BSD 3-Clause License\n\n" +
            "Redistribution and use in source and binary forms, with or without modification, are permitted provided that the following conditions are met:\n\n" +
            "* Redistributions of source code must retain the above copyright notice, this list of conditions and the following disclaimer.\n" +
            "* Redistributions in binary form must reproduce the above copyright notice, this list of conditions and the following disclaimer in the documentation and/or other materials provided with the distribution.\n" +
            "* Neither the name of the copyright holder nor the names of its contributors may be used to endorse or promote products derived from this software without specific prior written permission.\n\n" +
            "THIS SOFTWARE IS PROVIDED BY THE COPYRIGHT HOLDERS AND CONTRIBUTORS \"AS IS\" AND ANY EXPRESS OR IMPLIED WARRANTIES, INCLUDING, BUT NOT LIMITED TO, THE IMPLIED WARRANTIES OF MERCHANTABILITY AND FITNESS FOR A PARTICULAR PURPOSE ARE DISCLAIMED. IN NO EVENT SHALL THE COPYRIGHT HOLDER OR CONTRIBUTORS BE LIABLE FOR ANY DIRECT, INDIRECT, INCIDENTAL, SPECIAL, EXEMPLARY, OR CONSEQUENTIAL DAMAGES (INCLUDING, BUT NOT LIMITED TO, PROCUREMENT OF SUBSTITUTE GOODS OR SERVICES; LOSS OF USE, DATA, OR PROFITS; OR BUSINESS INTERRUPTION) HOWEVER CAUSED AND ON ANY THEORY OF LIABILITY, WHETHER IN CONTRACT, STRICT LIABILITY, OR TORT (INCLUDING NEGLIGENCE OR OTHERWISE) ARISING IN ANY WAY OUT OF THE USE OF THIS SOFTWARE, EVEN IF ADVISED OF THE POSSIBILITY OF SUCH DAMAGE.";
    }
}
