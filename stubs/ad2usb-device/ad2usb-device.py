#!/usr/bin/env python3
# Stand-in for the AD2USB device (a device is not rebuilt): it speaks the device's line protocol
# on standard input and output, so that socat can put it behind a pty or a TCP port.
#   V -> !VER line; C -> !CONFIG> line; C<settings> -> stores them, then !CONFIG>;
#   ! -> "Reading configuration", one !>Name(value)> prompt per setting, each answered by a line;
#   = -> !boot, a second = within a second -> !load, else !Ready.; in load mode one line back per
#   ':' record and !Ready. after the end record. Every other byte goes to standard error.
# Given a file, it sends that file's lines, one a second, once it has answered its first C.
import os
import select
import sys
import time

config = {"ADDRESS": "18", "CONFIGBITS": "ff00", "LRR": "N", "EXP": "NNNNN", "REL": "NNNN",
          "MASK": "ffffffff", "DEDUPLICATE": "N"}
ORDER = ["ADDRESS", "CONFIGBITS", "LRR", "EXP", "REL", "MASK", "DEDUPLICATE"]
ZONES = ["09-16", "17-24", "25-32", "33-40", "41-48"]
# Each prompt: its text, and how to read and store the answer.
PROMPTS = ([("Keypad Address", lambda: config["ADDRESS"], lambda v: config.update(ADDRESS=v)),
            ("Emulate Long Range Radio", lambda: config["LRR"], lambda v: config.update(LRR=v[0]))] +
           [("Enable zone expander for zones " + z, lambda i=i: config["EXP"][i],
             lambda v, i=i: config.update(EXP=config["EXP"][:i] + v[0] + config["EXP"][i + 1:]))
            for i, z in enumerate(ZONES)] +
           [("Enable relay module #%02d" % (i + 1), lambda i=i: config["REL"][i],
             lambda v, i=i: config.update(REL=config["REL"][:i] + v[0] + config["REL"][i + 1:]))
            for i in range(4)])


def send(text):
    sys.stdout.write(text)
    sys.stdout.flush()


def config_line():
    return "!CONFIG>" + "&".join(k + "=" + config[k] for k in ORDER) + "\r\n"


class Device:
    def __init__(self, scenario):
        self.line = ""
        self.stderr_open = False
        self.prompt = -1        # index of the prompt waiting for an answer
        self.loading = False
        self.boot_time = None   # time of the last '=' while no answer has been given
        self.scenario = scenario
        self.scenario_pos = 0
        self.scenario_started = False
        self.last_scenario = 0.0

    def next_prompt(self):
        self.prompt += 1
        if self.prompt < len(PROMPTS):
            name, value, _ = PROMPTS[self.prompt]
            send("!>%s(%s)>" % (name, value()))
        else:
            self.prompt = -1
            send(config_line())

    def end_of_line(self):
        line, self.line = self.line, ""
        if self.prompt >= 0:
            if line:
                PROMPTS[self.prompt][2](line)
            self.next_prompt()
        elif self.loading:
            if line.startswith(":"):
                send("!sent\r\n")
                if line[7:9] == "01":
                    self.loading = False
                    send("!Ready.\r\n")
        elif line == "V":
            send("!VER:ffffffff,V2.2a.8.2,TX;RX;SM;VZ;RF;ZX;RE;AU;3X;CG;DD;MF;LR;KE;MK;CB\r\n")
        elif line == "C":
            send(config_line())
            self.scenario_started = True
        elif line.startswith("C") and "=" in line:
            for pair in line[1:].split("&"):
                key, _, value = pair.partition("=")
                if key in config:
                    config[key] = value
            send(config_line())
        elif line:
            sys.stderr.write(line + ("" if self.stderr_open else "\n"))
            sys.stderr.flush()

    def byte(self, c):
        if c in "\r\n":
            if self.stderr_open:
                self.stderr_open = False
                sys.stderr.write("\n")
                sys.stderr.flush()
            self.end_of_line()
        elif self.prompt >= 0 or self.loading or self.line:
            self.line += c
        elif c == "!":
            send("!Reading configuration\r\n")
            self.next_prompt()
        elif c == "=":
            if self.boot_time is not None and time.time() - self.boot_time < 1:
                self.boot_time = None
                self.loading = True
                send("!load\r\n")
            else:
                self.boot_time = time.time()
                send("!boot\r\n")
        elif c in "CV":
            self.line = c
        else:
            # keys and custom commands, shown as they arrive
            self.stderr_open = True
            sys.stderr.write(c)
            sys.stderr.flush()

    def tick(self):
        if self.boot_time is not None and time.time() - self.boot_time >= 1:
            self.boot_time = None
            send("!Ready.\r\n")
        if self.scenario and self.scenario_started and time.time() - self.last_scenario >= 1:
            with open(self.scenario) as f:
                lines = f.read().splitlines()
            if self.scenario_pos < len(lines):
                self.last_scenario = time.time()
                send(lines[self.scenario_pos] + "\r\n")
                self.scenario_pos += 1


def main():
    device = Device(sys.argv[1] if len(sys.argv) > 1 else None)
    while True:
        ready, _, _ = select.select([0], [], [], 0.1)
        if ready:
            data = os.read(0, 4096)
            if not data:
                return
            for c in data.decode("ascii", "replace"):
                device.byte(c)
        device.tick()


if __name__ == "__main__":
    main()
