#!/usr/bin/env bash
# Stand-in video site for the tests (no video site can be reached here): a plain site that youtube-dl
# reads with its generic extractor. It makes a 10 s tone and a small WebP picture with ffmpeg, writes
# two pages whose JSON-LD VideoObject names them, one with a tracklist in its description and one
# without, and serves the folder on 127.0.0.1.
# Usage: stubs/site.sh PORT FOLDER
set -euo pipefail
address="http://127.0.0.1:$1"
folder=$2
mkdir -p "$folder"
ffmpeg -nostdin -y -loglevel error -f lavfi -i sine=frequency=440:duration=10 "$folder/audio.mp3"
ffmpeg -nostdin -y -loglevel error -f lavfi -i color=c=orange:s=64x36 -frames:v 1 "$folder/thumbnail.webp"

page() # NAME TITLE DESCRIPTION
{
    cat > "$folder/$1.html" <<PAGE
<html><head><title>$2</title><script type="application/ld+json">
{"@context": "https://schema.org", "@type": "VideoObject", "name": "$2", "description": "$3",
 "author": "Stub Channel", "duration": "PT10S", "uploadDate": "2026-01-01",
 "thumbnailUrl": "$address/thumbnail.webp", "contentUrl": "$address/audio.mp3"}
</script></head><body></body></html>
PAGE
}
page tracklist "Stub Artist - Stub Album" 'Tracklist:\n00:00 First Artist - Opening\n2. Second Artist - Middle 0:04\n0:07 | Third Artist - \"Closing\"'
page notracklist "Stub Uploads" 'A video with no tracklist.'
exec python3 -m http.server "$1" --bind 127.0.0.1 --directory "$folder"
