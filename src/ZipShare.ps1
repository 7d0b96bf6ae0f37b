# ZipShare: zips the files and folders it is given into one zip and serves it over HTTP on port
# 8080, with a page that links to it, until Ctrl+C. With neither switch only this PC can reach
# it; -Public shares on this PC's network, -Internet through an ssh tunnel to localhost.run.
# Written for Windows PowerShell 5.1, so no newer syntax.
param([switch]$Internet, [switch]$Public,
      [Parameter(ValueFromRemainingArguments = $true)][string[]]$Paths)
$ErrorActionPreference = "Stop"

if (-not $Paths) {
    # Dragging a file into the console types its path in double quotes.
    $answer = "$(Read-Host "Drag a file or folder here and press Enter")".Trim().Trim('"')
    if (-not $answer) { Write-Host "Nothing to share."; exit 1 }
    $Paths = @($answer)
}
foreach ($p in $Paths) {
    if (-not (Test-Path -LiteralPath $p)) { Write-Host "Not found: $p"; exit 1 }
}
$zip = Join-Path ([IO.Path]::GetTempPath()) "ZipShare.zip"
Compress-Archive -LiteralPath $Paths -DestinationPath $zip -Force
$page = Join-Path $PSScriptRoot "index.html"

# TcpListener, because HttpListener needs admin rights on Windows to listen on every address.
if ($Public) { $address = [Net.IPAddress]::Any } else { $address = [Net.IPAddress]::Loopback }
$listener = New-Object Net.Sockets.TcpListener($address, 8080)
$listener.Start()
Write-Host "Sharing $($Paths -join ', ')"
Write-Host "  On this PC: http://localhost:8080/"
if ($Public) {
    foreach ($ip in [Net.Dns]::GetHostAddresses([Net.Dns]::GetHostName())) {
        if ($ip.AddressFamily -eq "InterNetwork" -and -not [Net.IPAddress]::IsLoopback($ip)) {
            Write-Host "  On your network: http://$($ip):8080/"
        }
    }
}
if ($Internet) {
    # The tunnel service prints the public address into this console.
    Write-Host "  On the internet: the address the tunnel prints below"
    $tunnel = Start-Process ssh -ArgumentList "-R 80:localhost:8080 nokey@localhost.run" -NoNewWindow -PassThru
}
Write-Host "Press Ctrl+C to stop sharing."
try {
    while ($true) {
        # A blocking accept can't be interrupted by Ctrl+C, so poll.
        if (-not $listener.Pending()) { Start-Sleep -Milliseconds 200; continue }
        $client = $listener.AcceptTcpClient()
        # Browsers open connections they may never use; don't wait on them for ever.
        $client.ReceiveTimeout = 5000
        try {
            $stream = $client.GetStream()
            $reader = New-Object IO.StreamReader($stream)
            $request = $reader.ReadLine()
            while ($reader.ReadLine()) { }   # the headers, up to the blank line
            if ($request -match '^GET /ZipShare\.zip ') { $file = $zip; $type = "application/zip" }
            else { $file = $page; $type = "text/html; charset=utf-8" }
            $length = (Get-Item -LiteralPath $file).Length
            $head = [Text.Encoding]::ASCII.GetBytes("HTTP/1.1 200 OK`r`nContent-Type: $type`r`n" +
                "Content-Length: $length`r`nConnection: close`r`n`r`n")
            $stream.Write($head, 0, $head.Length)
            $body = [IO.File]::OpenRead($file)
            try { $body.CopyTo($stream) } finally { $body.Close() }
        } catch {   # a receiver that went away doesn't end the share
        } finally { $client.Close() }
    }
} finally {
    $listener.Stop()
    if ($tunnel) { Stop-Process -Id $tunnel.Id -ErrorAction SilentlyContinue }
}
