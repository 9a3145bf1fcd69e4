-- Prosody for the agsXMPP stand-in: plain SASL without TLS on 127.0.0.1, run as a normal process
-- (prosody.sh). Data folder, port and host come from the environment prosody.sh sets.
local data = os.getenv("PROSODY_DATA")
run_as_root = true
data_path = data
certificates = data
log = { info = data .. "/prosody.log" }
interfaces = { "127.0.0.1" }
c2s_ports = { tonumber(os.getenv("PROSODY_PORT") or "5222") }
s2s_ports = { }
modules_enabled = { "roster", "saslauth", "disco", "ping" }
modules_disabled = { "s2s" }
authentication = "internal_plain"
storage = "internal"
c2s_require_encryption = false
allow_unencrypted_plain_auth = true

VirtualHost (os.getenv("PROSODY_HOST") or "127.0.0.1")
