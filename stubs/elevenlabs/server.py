#!/usr/bin/env python3
"""Stand-in for the ElevenLabs text-to-speech service, which can't be reached here.

Answers POST /v1/text-to-speech/{voice_id}?output_format=pcm_22050 with a JSON body {"text": ...}
by speaking the text with espeak-ng: the body of the answer is the WAV's data chunk, raw 16-bit
little-endian mono PCM at 22050 Hz. A voice id ending in DK speaks Danish, any other English.
Run: python3 stubs/elevenlabs/server.py --port N (bound to 127.0.0.1). Each request is logged to
standard error."""
import argparse
import json
import subprocess
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

PREFIX = "/v1/text-to-speech/"


def wav_data(wav):
    """The samples of a WAV file: the data chunk, whose size espeak-ng leaves open when streaming."""
    pos = 12
    while pos + 8 <= len(wav):
        size = int.from_bytes(wav[pos + 4:pos + 8], "little")
        if wav[pos:pos + 4] == b"data":
            return wav[pos + 8:pos + 8 + size]
        pos += 8 + size + (size & 1)
    return b""


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body, content_type):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def fail(self, status, message):
        self.answer(status, json.dumps({"detail": {"status": "invalid_request", "message": message}}).encode(), "application/json")

    def do_POST(self):
        url = urlsplit(self.path)
        if not url.path.startswith(PREFIX) or len(url.path) == len(PREFIX):
            return self.fail(404, "Not found")
        voice_id = url.path[len(PREFIX):]
        if parse_qs(url.query).get("output_format", ["mp3_44100_128"])[0] != "pcm_22050":
            return self.fail(400, "Only output_format=pcm_22050 is served")
        try:
            text = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}").get("text")
        except (ValueError, AttributeError):
            return self.fail(400, "The body is not a JSON object")
        if not isinstance(text, str) or not text.strip():
            return self.fail(400, "A text is required")
        voice = "da" if voice_id.endswith("DK") else "en"
        wav = subprocess.run(["espeak-ng", "--stdout", "-v", voice, text], capture_output=True, check=True).stdout
        self.answer(200, wav_data(wav), "audio/pcm")


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, required=True)
    port = parser.parse_args().port
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()


if __name__ == "__main__":
    main()
