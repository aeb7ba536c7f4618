/*
 * Stand-in for MonoGame's Windows-side effect compiler command. On Linux dotnet-mgcb compiles each
 * HLSL shader by running `wine dotnet c:\fxccs.dll <inFile> <function> <profile> <flags>
 * <displayPath> <outFile>` inside the Wine prefix named by MGFXC_WINE_PATH. setup.sh publishes this
 * program as that prefix's dotnet.exe: it hands the source to D3DCompile of Microsoft's
 * d3dcompiler_47.dll, writes the bytecode to outFile and exits 0, or prints the compiler's
 * messages and exits 1.
 */
using System.Runtime.InteropServices;
using System.Text;

if (args.Length < 7)
{
    Console.Error.WriteLine("usage: dotnet fxccs.dll <inFile> <function> <profile> <flags> <displayPath> <outFile>");
    return 2;
}

var source = File.ReadAllBytes(args[1]);
uint flags = uint.Parse(args[4]);
// The display path is passed unquoted, so a path with spaces arrives as several arguments.
string displayPath = string.Join(' ', args[5..^1]);

int hr = Native.D3DCompile(source, source.Length, displayPath, 0, 0, args[2], args[3], flags, 0, out nint code, out nint errors);
if (errors != 0)
{
    Console.Error.Write(Encoding.ASCII.GetString(Native.Bytes(errors)).TrimEnd('\0'));
    Native.Release(errors);
}
if (hr < 0 || code == 0)
{
    Console.Error.WriteLine($"D3DCompile failed: 0x{hr:X8}");
    return 1;
}
File.WriteAllBytes(args[^1], Native.Bytes(code));
Native.Release(code);
return 0;

static unsafe class Native
{
    [DllImport("d3dcompiler_47.dll", CharSet = CharSet.Ansi)]
    public static extern int D3DCompile(byte[] src, nint size, string name, nint defines, nint include,
        string entry, string target, uint flags1, uint flags2, out nint code, out nint errors);

    /// <summary>Copies an ID3DBlob's contents (vtable: 3 GetBufferPointer, 4 GetBufferSize).</summary>
    public static byte[] Bytes(nint blob)
    {
        var vtbl = *(nint**)blob;
        var data = ((delegate* unmanaged<nint, nint>)vtbl[3])(blob);
        var size = ((delegate* unmanaged<nint, nint>)vtbl[4])(blob);
        return new ReadOnlySpan<byte>((void*)data, (int)size).ToArray();
    }

    /// <summary>IUnknown::Release (vtable slot 2).</summary>
    public static void Release(nint blob) => ((delegate* unmanaged<nint, uint>)(*(nint**)blob)[2])(blob);
}
